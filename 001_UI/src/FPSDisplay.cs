/*
 * Draws a frame-time and frame-rate readout in the top-right corner. It stays hidden until Toggle
 * is called and survives scene loads.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
	float deltaTime = 0.0f;
	bool showDisplay = false;
	
	void Awake()
	{
		DontDestroyOnLoad(this);
	}
	
	public void Toggle()
	{
		showDisplay = !showDisplay;
	}

	void Update()
	{
		// Moves 10% of the way toward each new frame time, which smooths out spikes. A steady
		// 0.0167 s frame shows "16.7 ms (60 fps)".
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}
	
	void OnGUI()
	{
		if (!showDisplay)
			return;
		
		int w = Screen.width, h = Screen.height;
		
		GUIStyle style = new GUIStyle();
		
		style.alignment = TextAnchor.UpperLeft;
		// Uses 2% of the screen height with integer math, so a height of 1080 gives 21.
		style.fontSize = h * 2 / 100;
		style.normal.textColor = Color.white;
		
		float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;
		
		string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		
		// Add if VTAR is running for record-keeping.
		GameObject vtarObjectCheck = GameObject.Find("VTAR");
		if (vtarObjectCheck != null)
			text += " !VTAR!";
		Vector2 textSize = style.CalcSize(new GUIContent(text));
		
		// Right-aligns the label with a 10-pixel margin.
		Rect rect = new Rect(w - textSize.x - 10, 0, w, h * 2 / 100);
		
		GUI.Label(rect, text, style);
	}
}
