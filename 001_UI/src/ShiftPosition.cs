/*
 * Moves the transform from its start toward start plus Delta by ShiftBase's Progress, in world
 * space or, optionally, local space.
 */
using UnityEngine;

public class ShiftPosition : ShiftBase
{
    public Vector3 Delta;

    public bool UseLocalPositionAsStart;

    // Internal
    private Vector3 _velocity = Vector3.zero;
    private Vector3 _to;
    private Vector3 _from;

    public override void Init()
    {
        if (UseLocalPositionAsStart)
        {
            // The start is captured once per Init, so repeated activations reuse it rather than
            // the current position.
            _from = transform.localPosition;
        }
        else
        {
            _from = transform.position;
        }
        base.Init();
    }

    public override void Activate()
    {
        base.Activate();
        // With screen-space conversion, Delta is divided by ScreenScale: e.g. Delta (100,0,0) with
        // scale 100 moves 1 unit.
        _to = _from + (Delta/(ConvertToScreenSpace ? ScreenScale : 1));
    }

    public override void UpdateAction()
    {
        if (Active)
        {
            // A NaN target component, such as a zero Delta component over a zero ScreenScale,
            // skips the whole frame, including the timer advance in base.UpdateAction.
            if (float.IsNaN(_to.x) || float.IsNaN(_to.y) || float.IsNaN(_to.z))
            {
                return;
            }
            
            if (ConvertToScreenSpace || !UseLocalPositionAsStart)
            {
                transform.position = Vector3.Lerp(_from, _to, Progress);
            }
            else
            {
                transform.localPosition = Vector3.Lerp(_from, _to, Progress);
            }
            base.UpdateAction();
        }
    }
}
