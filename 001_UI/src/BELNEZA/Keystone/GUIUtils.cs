using UnityEngine;
using System.Collections.Generic;

namespace BELNEZA.Keystone
{
	public static class GUIUtils
	{
		#region list functions

		/// <summary>
		/// Item list placeholder; draws nothing.
		/// </summary>
		/// <returns>Always <c>false</c>.</returns>
		/// <param name="l">L.</param>
		/// <param name="titleLabel">Title label.</param>
		/// <param name="addItemLabel">Add item label.</param>
		/// <param name="emptyListLabel">Empty list label.</param>
		public static bool DrawItemList <T> (List<T> l, string titleLabel, string addItemLabel, string emptyListLabel = "Empty", bool reorder = false) where T : class, IRenderable, new()
		{
			bool changed = false;

			return changed;
		}

		#endregion
    
		/// <summary>
		/// Draws an item row with a close button.
		/// </summary>
		/// <returns><c>true</c>, if the close button was clicked.</returns>
		/// <param name="itemName">Item name.</param>
		public static bool Item(string itemName)
		{
			bool deleteItem = false;
            GUILayout.BeginHorizontal();
            // With CloseButton as shown returning false, Item always returns false.
            if (CloseButton(true)) 
				deleteItem = true;
		
			GUILayout.Label(itemName);
			GUILayout.EndHorizontal();

			return deleteItem;
		}

		/// <summary>
		/// Draws the horizontal label pair.
		/// </summary>
		/// <param name="label">Label.</param>
		/// <param name="text">Text.</param>
		/// <param name="labelWidth">Label width.</param>
		public static void DrawHorizontalLabelPair(string label, float text, int labelWidth = 200, int textWidth = 400, int height = 20)
		{
			// The number is formatted with the current culture.
			DrawHorizontalLabelPair(label, text.ToString(), labelWidth, textWidth, height);
		}

		/// <summary>
		/// Draws the horizontal label pair.
		/// </summary>
		/// <param name="label">Label.</param>
		/// <param name="text">Text.</param>
		/// <param name="labelWidth">Label width.</param>
		public static void DrawHorizontalLabelPair(string label, string text, int labelWidth = 200, int textWidth = 400, int height = 20)
		{
			GUILayout.BeginHorizontal();
		
			GUILayout.Label(label, GUILayout.Width(labelWidth), GUILayout.Height(height));
			GUILayout.Label(text, GUILayout.Width(textWidth), GUILayout.Height(height));
		
			GUILayout.EndHorizontal();
		}

		/// <summary>
		/// Close button placeholder; draws nothing.
		/// </summary>
		/// <returns>Always <c>false</c>.</returns>
		public static bool CloseButton(bool useConfirmation = true)
		{
			return false;
		}


		
		/// <summary>
		/// Toggle placeholder; draws nothing.
		/// </summary>
		/// <returns>The unchanged value.</returns>
		/// <param name="label">Label.</param>
		/// <param name="v">V.</param>
		public static bool EditorDrawToggle(string label, bool v, TextAnchor alignment = TextAnchor.MiddleLeft)
		{
			return v;
		}

		/// <summary>
		/// Tints all later GUI drawing until it is set again.
		/// </summary>
		public static void SetColor(Color c)
		{
			GUI.color = c;
		}

		/// <summary>
		/// Begins an indent.  Make sure to call EndHorizontalIndent() when done.
		/// </summary>
		/// <param name="px">Indent in pixels.</param>
		public static void BeginHorizontalIndent(int px = 15)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Space(px);
			GUILayout.BeginVertical();
		}

		public static void EndHorizontalIndent()
		{
			// Closes the groups in reverse order of BeginHorizontalIndent.
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
		}

		/// <summary>
		/// Draws a label in a horizontal layout gui
		/// </summary>
		/// <param name="label">Label.</param>
		/// <param name="fontSize">Font size.</param>
		/// <param name="color">Color.</param>
		public static void LayoutLabel(string label, int fontSize = 12, Color? color = null)
		{
			int originalSize = GUI.skin.label.fontSize;
			// The label style is shared by every GUI.Label, so the size is restored afterwards.
			if (GUI.skin.label.fontSize != fontSize)
				GUI.skin.label.fontSize = fontSize;

			GUI.color = color == null ? Color.white : (Color)color;

			GUILayout.Label(label);

			// Resets to white rather than to the caller's previous colour.
			GUI.color = Color.white;
			if (GUI.skin.label.fontSize != originalSize)
				GUI.skin.label.fontSize = originalSize;
		}
    
		/// <summary>
		/// The caller owns the returned texture. For example, 2x2 fills 4 pixels, and Apply uploads
		/// them to the GPU.
		/// </summary>
		public static Texture2D MakeTexture(int width, int height, Color col)
		{
			Color[] pix = new Color[width * height];

			for (int i = 0; i < pix.Length; ++i)
				pix[i] = col;

			Texture2D result = new Texture2D(width, height);
			result.SetPixels(pix);
			result.Apply();

			return result;
		}

		public static void SaveButton(GameObject go, string text = "SAVE")
		{
		}
	}
}
