/*
 * Scrolls the main camera sideways from one-finger drags, keeping a horizontal velocity that each
 * drag adds to and each frame damps.
 */
using UnityEngine;

public class CameraScroller : MonoBehaviour {
    float delta_x = 0;
    Camera c;

    void Update()
    {

      if (Input.touchCount > 0)
      {
          if (Input.GetTouch(0).phase == TouchPhase.Moved)
          {
            Vector2 thing = Input.GetTouch(0).deltaPosition;

            if (thing.x <= -1.0f) thing.x = -1.0f;
            if (thing.x >= 1.0f) thing.x = 1.0f;

            delta_x -= thing.x;
        }
      }

      // Caps speed at 1.25 world units per second; the 0.96 damping is applied per frame, so glide
      // length depends on frame rate.
      delta_x = Mathf.Clamp(delta_x, -1.25f, 1.25f);

        Vector3 newX = Camera.main.transform.position;
        newX.x += delta_x * Time.deltaTime;
        delta_x *= 0.96f;

        Camera.main.transform.position = newX;
    }
}
