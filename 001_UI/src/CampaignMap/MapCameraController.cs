/*
 * Pans and zooms a campaign map camera from touch, mouse drag and scroll wheel input, keeping the
 * view inside a map canvas. Awake measures the canvas corners in world space and the camera's
 * tilt, and Update turns input into shifts of _cameraTarget. MoveCamera then clamps that target to
 * limits, eases the camera toward it and recomputes the limits, since zoom changes how much map is
 * visible. Input is dropped while _lerping is set or while the windows manager reports an open
 * screen, popup or critical window.
 */
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using System.Collections;
using UnityEngine;

namespace CampaignMap {
	public class MapCameraController : MonoBehaviour {
		/// <summary>
		/// Must be assigned before Awake, which reads its transform and RectTransform.
		/// </summary>
		public MapCanvasController MapCanvas;

		public float ZoomSpeed = 0.05f;
		/// <summary>
		/// Bounds orthographicSize in orthographic mode, or fieldOfView when FovZoom is set.
		/// </summary>
		public float MinZoom = 10;
		public float MaxZoom = 40;

		public float ScrollSpeed = 15;

		public bool FovZoom = true;

		/// <summary>
		/// Exclusive bounds on the target's y when zoom moves the camera instead.
		/// </summary>
		public float MinDist = 20;
		public float MaxDist = 100;

		private float _lerpSpeed = 100;

		private Vector3 _lerpEnd = Vector3.zero;

		private Camera _camera;

		public float MoveSpeed = 1;
		public float SpeedMultiplier = 0.2f;

		private bool _lastPositionSet;
		private Vector2 _lastPosition;

		/// <summary>
		/// Screen pixels of movement that must build up before a press counts as a drag, so taps do
		/// not pan.
		/// </summary>
		private float _threshold = 10.0f;

		private Vector3 _cameraTarget = Vector3.zero;

		private float _perpDist;
		private Vector3 _mapBottomLeft;
		private Vector3 _mapTopRight;

		/// <summary>
		/// True when pitch plus half the vertical field of view exceeds 90 degrees, e.g. pitch 70
		/// and fov 60 gives 90-70-30 = -10; CalculateLimits uses a different geometry in that case.
		/// </summary>
		private bool _obtuseAngle = false;

		private bool _lerping = false;

		private float _minX;
		private float _maxX;
		private float _minZ;
		private float _maxZ;

		private float _hFOV;

		/// <summary>
		/// Summed movement since the press began; reset on release and compared against _threshold.
		/// </summary>
		private float _accumulatedDelta = 0;

		private bool _isDragging;
		private bool _isMoving;
		private bool _isZooming;

		private void Awake() {
			_camera = GetComponent<Camera>();

			_hFOV = _camera.HorizontalFieldOfView();
			_cameraTarget = _camera.transform.position;
			RefreshDistance();
			if (90f - _camera.transform.rotation.eulerAngles.x - (_camera.fieldOfView / 2.0f) < 0f) {
				_obtuseAngle = true;
			}
			CalculateCorners();
			CalculateLimits();
		}

		public bool IsDragging() {
			return _isDragging;
		}

		/// <summary>
		/// One-finger pan and two-finger pinch exclude each other through _isMoving and _isZooming
		/// until all touches end.
		/// </summary>
		private void Update() {
			if (_lerping || DisableMovement()) {
				_isDragging = false;
				_isMoving = false;
				_isZooming = false;
				_lastPositionSet = false;
				return;
			}

			Touch[] touches = Input.touches;


			if (touches.Length > 0) {
				// 1 finger - Move camera
				if (touches.Length == 1 && !_isZooming && touches[0].deltaTime > 0 && !Mathf.Approximately(touches[0].deltaTime, 0)) {
					Vector2 deltaMagnitude = (touches[0].deltaPosition * Time.deltaTime) / touches[0].deltaTime;
					_accumulatedDelta += deltaMagnitude.magnitude;
					if (_accumulatedDelta > _threshold) {
						// Resyncing the target to the camera at drag start stops a stale eased
						// target from making the view jump.
						if (!_isDragging) {
							_cameraTarget = _camera.transform.position;
						}
						_isDragging = true;
						_isMoving = true;
						// Dividing by screen size keeps pan speed tied to the fraction of screen
						// swept, e.g. 54 px on a 1080 px wide screen gives 50.
						float deltaX = (deltaMagnitude.x / Screen.width) * 1000.0f;
						float deltaY = (deltaMagnitude.y / Screen.height) * 1000.0f;
						_cameraTarget.x += (deltaX * -1.0f) * SpeedMultiplier;
						_cameraTarget.z += (deltaY * -1.0f) * SpeedMultiplier;
					}
				}
				// 2 fingers - Zoom current camera
				if (touches.Length == 2 && !_isMoving) {
					_isDragging = true;
					Touch touchZero = touches[0];
					Touch touchOne = touches[1];
					if (touchZero.deltaTime > 0 && !Mathf.Approximately(touchZero.deltaTime, 0) &&
						touchOne.deltaTime > 0 && !Mathf.Approximately(touchOne.deltaTime, 0)) {
						_isZooming = true;
						Vector2 touchZeroPrevPos = touchZero.position - (touchZero.deltaPosition);
						Vector2 touchOnePrevPos = touchOne.position - (touchOne.deltaPosition);
						Vector2 prevMagnitude = touchZeroPrevPos - touchOnePrevPos;
						Vector2 currentMagnitude = touchZero.position - touchOne.position;
						// Positive when the fingers close together, which zooms out; clamped to ±5
						// per frame.
						float deltaMagnitude = prevMagnitude.magnitude - currentMagnitude.magnitude;
						deltaMagnitude = Mathf.Clamp(deltaMagnitude, -5, 5); // To smooth out sometimes random jumps
						ZoomCamera(deltaMagnitude);
					}
				}
			} else {
				if (Input.GetMouseButtonDown(0)) {
					_lastPosition = Input.mousePosition;
					_lastPositionSet = true;
				} else if (Input.GetMouseButtonUp(0)) {
					_lastPositionSet = false;
					_accumulatedDelta = 0;
					_isDragging = false;
				} else if (Input.GetAxis("Mouse ScrollWheel") < 0f) {
					ZoomCamera(5f);
				} else if (Input.GetAxis("Mouse ScrollWheel") > 0f) {
					ZoomCamera(-5f);
				}
			}

			// Ends the drag state after the mouse is released and no touches remain.
			if (touches.Length <= 0 && _isDragging && !_lastPositionSet) {
				_accumulatedDelta = 0;
				_isDragging = false;
				_isMoving = false;
				_isZooming = false;
			}

			if (_lastPositionSet) {
				Vector2 currentPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				_accumulatedDelta += (currentPos - _lastPosition).magnitude;
				if (_accumulatedDelta > _threshold) {
					if (!_isDragging) {
						_cameraTarget = _camera.transform.position;
					}
					_isDragging = true;
					// Mouse pan moves 0.1 world units per pixel, inverted so the map follows the
					// cursor.
					_cameraTarget.x += ((currentPos.x - _lastPosition.x) * -1.0f) * 0.1f;
					_cameraTarget.z += ((currentPos.y - _lastPosition.y) * -1.0f) * 0.1f;
				}
				_lastPosition = Input.mousePosition;
			}

			MoveCamera();
		}

		public void RefreshDistance() {
			// Uses the target's height rather than the camera's current height.
			_perpDist = Mathf.Abs(MapCanvas.transform.position.y - _cameraTarget.y);
		}

		public void FocusOn(Vector3 position) {
			// For a camera pitched down by x degrees at height _perpDist, the looked-at point lies
			// this far ahead in z, e.g. height 50 at 45 degrees gives 50.
			float zDisplacement = _perpDist / Mathf.Tan(_camera.transform.rotation.eulerAngles.x * Mathf.Deg2Rad);
			   _cameraTarget = new Vector3(position.x, _perpDist, position.z - zDisplacement);
		}

		/// <summary>
		/// Clamps the end to the current limits and moves at _lerpSpeed world units per second;
		/// Vector3.Lerp caps the fraction at 1, so the loop exits on arrival.
		/// </summary>
		private IEnumerator LerpRoutine(Vector3 endPosition) {
			float startTime = Time.time;
			_lerpEnd = endPosition;

			_lerpEnd.x = Mathf.Clamp(_lerpEnd.x, _minX, _maxX);
			_lerpEnd.z = Mathf.Clamp(_lerpEnd.z, _minZ, _maxZ);

			Vector3 startPosition = _camera.transform.position;
			_lerping = true;
			while (_camera.transform.position != _lerpEnd) {
				float journeyLength = Vector3.Distance(startPosition, _lerpEnd);
				float distCovered = (Time.time - startTime) * _lerpSpeed;
				float fracJourney = distCovered / journeyLength;
				_camera.transform.position = Vector3.Lerp(startPosition, _lerpEnd, fracJourney);
				yield return null;
			}
			_lerping = false;
		}

		private void MoveCamera() {
			if (DisableMovement()) {
				return;
			}
			ClampCamera();
			// Covers 9 × deltaTime of the remaining gap each frame, about 0.15 at 60 fps, giving
			// an ease-out.
			_camera.transform.position = Vector3.Lerp(_camera.transform.position, _cameraTarget,Time.deltaTime * 9);
			// Limits are recomputed after moving because a zoom may have changed the distance to
			// the canvas.
			CalculateLimits();

			return;
		}

		private void ZoomCamera(float deltaMagDiff) {
			if (DisableMovement()) {
				return;
			}

			if (_camera.orthographic) {
				_camera.orthographicSize += deltaMagDiff * ZoomSpeed;
				// Leaves the size 0.001 below the clamped value.
				_camera.orthographicSize = Mathf.Clamp(_camera.orthographicSize, MinZoom, MaxZoom) - 0.001f;
			} else if (FovZoom) {
				_camera.fieldOfView += (deltaMagDiff * ZoomSpeed);
				_camera.fieldOfView = Mathf.Clamp(_camera.fieldOfView, MinZoom, MaxZoom) - 0.001f;
			} else {
				// Positive deltas move backward along the view direction, away from the map.
				Vector3 movement = _camera.transform.forward * (deltaMagDiff * ZoomSpeed) * -10f;
				float ydist = _cameraTarget.y + movement.y;
				// A step that would leave the range is rejected whole, not shortened.
				if (ydist > MinDist && ydist < MaxDist) {
					_cameraTarget += movement;
				}

				RefreshDistance();
			}
		}

		private void ClampCamera() {
			float x = Mathf.Clamp(_cameraTarget.x, _minX, _maxX);
			float z = Mathf.Clamp(_cameraTarget.z, _minZ, _maxZ);
			_cameraTarget = new Vector3(x, _cameraTarget.y, z);
		}

		private void CalculateCorners() {
			// Corners are found from the rect's width and height about its local origin and then
			// converted to world space.
			RectTransform rt = MapCanvas.GetComponent<RectTransform>();

			//Calculate the bottom left corner
			Vector3 bl = new Vector3(-rt.rect.width / 2, -rt.rect.height / 2, 0f);
			_mapBottomLeft = MapCanvas.transform.TransformPoint(bl);
			//Calculate the top right corner
			Vector3 tr = new Vector3(rt.rect.width / 2, rt.rect.height / 2, 0f);
			_mapTopRight = MapCanvas.transform.TransformPoint(tr);
		}


		/// <summary>
		/// Insets the map corners by half the visible ground width in x and by the ground distances
		/// to the near and far view edges in z, so the view never shows past the map.
		/// </summary>
		private void CalculateLimits() {
			RefreshDistance();
			_hFOV = _camera.HorizontalFieldOfView();
			if (_obtuseAngle) {
				//Camera side 1 angle. This is from the camera to the plane
				float side1Angle = (_camera.fieldOfView / 2.0f) - (90f - _camera.transform.rotation.eulerAngles.x);
				//Camera side 1 actual distance
				float side1Dist = _perpDist / (Mathf.Cos(side1Angle * Mathf.Deg2Rad));
				//half of Width of that triangle 
				float hW = side1Dist * Mathf.Tan((_hFOV / 2) * Mathf.Deg2Rad);
				_minX = _mapBottomLeft.x + hW;
				_maxX = _mapTopRight.x - hW;
				//z0, that's really easy.
				_minZ = _mapBottomLeft.z + (_perpDist * Mathf.Tan(side1Angle * Mathf.Deg2Rad));
				//z for the top right corner
				_maxZ = _mapTopRight.z - (_perpDist * Mathf.Tan((_camera.fieldOfView - side1Angle) * Mathf.Deg2Rad));
			} else {
				//Camera side 1 angle. This is from the camera to the plane
				float side1Angle = 90f - _camera.transform.rotation.eulerAngles.x - (_camera.fieldOfView / 2.0f);
				//Camera side 1 actual distance
				float side1Dist = _perpDist / (Mathf.Cos(side1Angle * Mathf.Deg2Rad));
				//half of Width of that triangle 
				float hW = side1Dist * Mathf.Tan((_hFOV / 2) * Mathf.Deg2Rad);
				_minX = _mapBottomLeft.x + hW;
				_maxX = _mapTopRight.x - hW;
				//z0, that's really easy.
				_minZ = _mapBottomLeft.z - (_perpDist * Mathf.Tan(side1Angle * Mathf.Deg2Rad));
				//z for the top right corner
				_maxZ = _mapTopRight.z - (_perpDist * Mathf.Tan((_camera.fieldOfView + side1Angle) * Mathf.Deg2Rad));
			}
		}

		/// <summary>
		/// With no windows manager present, movement is always allowed.
		/// </summary>
		private bool DisableMovement() {
			if(WindowsManager.Instance == null) {
				return false;
			}
			return (WindowsManager.Instance.ActiveWindows(UILayer.SCREEN) > 0 || WindowsManager.Instance.ActiveWindows(UILayer.POPUP) > 0 || WindowsManager.Instance.ActiveWindows(UILayer.CRITICAL) > 0);
		}

	}

}
