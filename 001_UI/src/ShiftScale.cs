using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Interpolates localScale between From and To by ShiftBase's Progress, so ping-pong legs scale
/// back toward From.
/// </summary>
public class ShiftScale : ShiftBase
{
    private Vector3 _inVel = Vector3.zero;
    private Vector3 _outVel = Vector3.zero;

    public Vector3 From = Vector3.one;

    public Vector3 To = Vector3.one;

    public override void UpdateAction()
    {
        if (Active)
        {
            transform.localScale = Vector3.Lerp(From, To, Progress);
            base.UpdateAction();
        }
    }
}
