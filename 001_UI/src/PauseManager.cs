/*
 * Escape shows or hides the Canvas on this object and flips the game between paused and running;
 * Quit exits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour {

    private Canvas canvas;
    private void Start()
    {
        canvas = GetComponent<Canvas>();
    }
    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            canvas.enabled = !canvas.enabled;
            Pause();                  
        }
        

	}

    public void Pause()
    {
        // Any nonzero time scale becomes 0, and 0 becomes 1, so a slowed scale such as 0.5 comes
        // back as 1.
        Time.timeScale = Time.timeScale == 0 ? 1 : 0;
    }
    public void Quit()
    {
        Application.Quit();
    }
}
