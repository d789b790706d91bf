/*
 * At Start, stores this object's Canvas referencePixelsPerUnit as the static RootScale that
 * ShiftBase reads.
 */
using UnityEngine;
using UnityEngine.Events;


public class ShiftRoot : MonoBehaviour
{
    public static float RootScale;

    public void Start()
    {
        Canvas canvas = GetComponent<Canvas>();
        if (canvas == null)
        {
            return;
        }
        RootScale = canvas.referencePixelsPerUnit;
    }
}
