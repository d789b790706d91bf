/*
 * Spins the object about Z, with speed shaped by a repeating one-second curve.
 */
using UnityEngine;

public class RotateTween : MonoBehaviour
{
    public AnimationCurve Curve;
    public float RotateSpeed = 1.0f;

    private float _time = 0.0f;

    public void Update()
    {
        float angle = (Time.deltaTime * RotateSpeed) * Curve.Evaluate(_time);
        this.transform.Rotate(new Vector3(0.0f, 0.0f, -angle));

        _time = _time + Time.deltaTime;
        // Resetting to zero drops any overshoot past one second.
        if (_time >= 1.0f)
        {
            _time = 0.0f;
        }
    }
}
