/*
 * Passes every image this camera renders through the material mat before it is displayed.
 */
using UnityEngine;

public class CamScript : MonoBehaviour
{

    public Material mat;

    void Start()
    {

    }

    void Update()
    {

    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }
}
