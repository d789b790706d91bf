/*
 * Toggles global shader keywords from number keys 1 to 6 or from multi-finger taps, and starts
 * every keyword enabled. Each frame Update checks the keys, then counts the fingers still on the
 * screen and keeps the largest count seen while the gesture lasts. When the last finger lifts,
 * that largest count goes to SwitchShader like a key press, and the count resets. Indices 1 to 5
 * each flip one keyword, and 6 turns them all back on.
 */
using UnityEngine;

public class ShaderSwitchingController : MonoBehaviour
{
    /// <summary>
    /// Highest number of fingers touching at once since the current gesture began; zero means no
    /// gesture is pending.
    /// </summary>
    int maxFingerCount;
    // Start is called before the first frame update
    void Start()
    {
        // Every keyword starts enabled, so the first toggle of any feature turns it off.
        Defaults();
    }

    // Update is called once per frame
    void Update()
    {
        // The else-if chain handles at most one key per frame; if several are pressed together,
        // the lowest number wins.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            SwitchShader(1);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            SwitchShader(2);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            SwitchShader(3);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            SwitchShader(4);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            SwitchShader(5);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            SwitchShader(6);
        }




        // Touches report Ended or Canceled in the frame the finger lifts, so those are left out of
        // the count.
        int validFingers = 0;
        foreach(var touch in Input.touches)
        {
            if( touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
            {
                validFingers++;
            }
        }

        if(validFingers > maxFingerCount)
        {
            maxFingerCount = validFingers;
        }

        // Example: three fingers go down and lift one at a time; the count runs 3, 2, 1, 0, the
        // maximum stays 3, and the frame with 0 toggles DIFFUSE_ON once.
        if(validFingers == 0 && maxFingerCount != 0)
        {
            Debug.Log("Fingercount = " + maxFingerCount);
            SwitchShader(maxFingerCount);
            maxFingerCount = 0;
        }
    }

    void SwitchShader(int index)
    {
        // A finger count above 6 matches no case and changes nothing, though the maximum is still
        // reset.
        switch(index)
        {
            case 6:
                Debug.Log("6");
                Defaults();
                break;

            case 1:
                Debug.Log("1");
                if(Shader.IsKeywordEnabled("EMISSIVE_ON"))
                {
                    Shader.DisableKeyword("EMISSIVE_ON");
                    Debug.Log("EMISSIVE OFF");
                }
                else
                {
                    Shader.EnableKeyword("EMISSIVE_ON");
                    Debug.Log("EMISSIVE_ON");
                }
                break;
            
            case 2:
                Debug.Log("2");
                if(Shader.IsKeywordEnabled("LIGHTWRAP_ON"))
                {
                    Shader.DisableKeyword("LIGHTWRAP_ON");
                    Debug.Log("LIGHTWRAP OFF");
                }
                else
                {
                    Shader.EnableKeyword("LIGHTWRAP_ON");
                    Debug.Log("LIGHTWRAP ON");
                }
                break;



            case 3:
                Debug.Log("3");
                if(Shader.IsKeywordEnabled("DIFFUSE_ON"))
                {
                    Shader.DisableKeyword("DIFFUSE_ON");
                    Debug.Log("DIFFUSE OFF");
                }
                else
                {
                    Shader.EnableKeyword("DIFFUSE_ON");
                    Debug.Log("DIFFUSE ON");
                }
                break;
             
            case 4:
                Debug.Log("4");
                if(Shader.IsKeywordEnabled("SPECULAR_ON"))
                {
                    Shader.DisableKeyword("SPECULAR_ON");
                    Debug.Log("SPECULAR OFF");
                }
                else
                {
                    Shader.EnableKeyword("SPECULAR_ON");
                    Debug.Log("SPECULAR ON");
                }
                break;

            case 5:
                Debug.Log("5");
                if(Shader.IsKeywordEnabled("NORMALMAP_ON"))
                {
                    Shader.DisableKeyword("NORMALMAP_ON");
                    Debug.Log("NORMALMAP OFF");
                }
                else
                {
                    Shader.EnableKeyword("NORMALMAP_ON");
                    Debug.Log("NORMALMAP ON");
                }
                break;
        }
    }

    /// <summary>
    /// LIGHTMAP_ON is never toggled by any case, so this is the only place it is set.
    /// </summary>
    void Defaults()
    {
        Shader.EnableKeyword("EMISSIVE_ON");
        Shader.EnableKeyword("LIGHTWRAP_ON");
        Shader.EnableKeyword("DIFFUSE_ON");
        Shader.EnableKeyword("SPECULAR_ON");
        Shader.EnableKeyword("NORMALMAP_ON");
        Shader.EnableKeyword("LIGHTMAP_ON");
    }
}
