using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves its transform between two world positions along one of its curves over Duration seconds,
/// then calls back. A new Animate or StopAnimation cancels the running move without calling back.
/// </summary>
public class AnimCurveTool : MonoBehaviour
{
    public float Duration = 0.3f;
    public AnimationCurve[] Curves = new AnimationCurve[0];

    private Coroutine _routine;

    public void Animate(Vector3 from, Vector3 to, Action onComplete, int curveIndex)
    {
        StopAnimation();
        // A missing curve falls back to a straight linear move.
        AnimationCurve curve = (curveIndex >= 0 && curveIndex < Curves.Length && Curves[curveIndex] != null) ? Curves[curveIndex] : AnimationCurve.Linear(0f, 0f, 1f, 1f);
        _routine = StartCoroutine(AnimateRoutine(from, to, curve, onComplete));
    }

    public void StopAnimation()
    {
        if (_routine != null)
        {
            StopCoroutine(_routine);
            _routine = null;
        }
    }

    private IEnumerator AnimateRoutine(Vector3 from, Vector3 to, AnimationCurve curve, Action onComplete)
    {
        float t = 0f;
        while (t < Duration)
        {
            transform.position = Vector3.LerpUnclamped(from, to, curve.Evaluate(t / Duration));
            yield return null;
            t += Time.deltaTime;
        }
        transform.position = to;
        _routine = null;
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
