/*
 * Once play starts, stops any iTween on the object, waits one fixed step, puts the object at
 * startPosition and starts an endless ease-in-out ping-pong move to endPosition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Demo helper script showing how to use use iTween C# properties.
/// </summary>
[System.Serializable]
public class TweenHelper : MonoBehaviour
{

    public Vector3 startPosition = Vector3.zero;
    public Vector3 endPosition = Vector3.zero;

    public TweenHelper() { }

    public void Setup()
    {
        // Does nothing in edit mode.
        if (Application.isPlaying)
        {
            StopCoroutine(LetsPlay());
            StartCoroutine(LetsPlay());
        }
    }

    IEnumerator LetsPlay()
    {
        iTween.Stop(this.gameObject);

        yield return new WaitForFixedUpdate();

        this.gameObject.transform.position = startPosition;
        // The easing and ping-pong loop are fixed here; only the two positions come from the
        // inspector.
        iTween.MoveTo(this.gameObject, iTween.Hash("x", endPosition.x, "y", endPosition.y, "z", endPosition.z, "easeType", "easeInOutExpo", "loopType", "pingPong"));


    }

    void Start()
    {
        this.Setup();
    }
}
