/*
 * Empty component whose Start and Update callbacks do nothing.
 */
using UnityEngine;

public class LightmapInitializer : MonoBehaviour 
{
    void Start()
    {
    }

    void Update()
    {
    }
}
