using UnityEngine;

namespace BELNEZA.Keystone
{
    /// <summary>
    /// Computes the horizontal field of view from the camera's vertical field of view and aspect.
    /// </summary>
    public static class CameraExtension
    {
        public static float HorizontalFieldOfView(this Camera camera)
        {
            const float deg2rad = Mathf.PI/180f;
            const float rad2deg = 1/deg2rad;

            float vFOVrad = camera.fieldOfView * deg2rad;
            // fieldOfView is the vertical angle in degrees. For 60 degrees at aspect 16/9: tan(30)
            // = 0.577, times 1.778 = 1.026, atan gives 45.7, so about 91.5 degrees.
            float hFOVrad = 2f * Mathf.Atan(Mathf.Tan(vFOVrad/2f)*camera.aspect);
            float hFOV = rad2deg * hFOVrad;
            return hFOV;
        }
    }
}
