/*
 * Marks a UI element or world object as the target of a tutorial step and registers it with
 * FtueManager under an id that gets a card or enemy suffix. When FtueManager calls
 * ShowInstruction, the target is highlighted: a dimming mask may be shown with the target's canvas
 * sorted above it, an arrow or finger prefab points at it, and one completion trigger is hooked
 * up. The trigger is a button click, the ability-equipped game event, or a screen action
 * registered with FtueManager. OnAction undoes the highlight and then reports the id back through
 * OnComponentAction. OnDestroy does the same cleanup and unregisters the id if the object goes
 * away mid-step.
 */
using UnityEngine;
using System;
using BELNEZA.Client.Gamedata;
using Newtonsoft.Json;
using BELNEZA.Events;
using UI;
using BELNEZA.Keystone.UI;
using static BELNEZA.AssetManager;

namespace BELNEZA.FTE
{
	public class FtueComponent : MonoBehaviour
	{
		/// <summary>
		/// Base id set in the editor. RegisterComponent appends "_" plus a card or enemy id, so
		/// "Slot" can become "Slot_7". The unsuffixed value is kept in _idPrefix.
		/// </summary>
		public string Id;

		/// <summary>
		/// When true, the arrow position is converted from the world camera to the UI camera and
		/// the mask is parented under the nearest CanvasScaler. A world button also gets its own
		/// Canvas and GraphicRaycaster, and its clicks are ignored while it is not interactable.
		/// </summary>
		public bool WorldObject = false;

		/// <summary>
		/// True only after Start has found a Button among the children; it is false before Start
		/// runs.
		/// </summary>
		public bool CanReceiveInput
		{
			get 
			{
				return _button != null;
			}
		}

		private UnityEngine.UI.Button _button;
		private CanvasGroup _canvasGroup;
		private Rect _rect;
		private GameObject _arrow;
		private FTEData _data;
		private GameObject _mask;
		private Canvas _canvas;
		private Canvas _arrowCanvas;
		private UnityEngine.UI.GraphicRaycaster _rayCaster;
		private Vector3 _currentScale;

		private Vector3 _currentPosition = Vector3.zero;
		private string _idPrefix;
		/// <summary>
		/// These flags are set only when this class added the component. OnAction destroys only
		/// those, so canvases and raycasters that already existed survive.
		/// </summary>
		private bool _canvasAdded;
		private bool _rayCasterAdded;
		/// <summary>
		/// Sorting values saved before the mask path overrides them; OnAction restores them on a
		/// pre-existing canvas.
		/// </summary>
		private bool _prevOverrideSorting;
		private int _prevSortingOrder;
		/// <summary>
		/// Holds the equipped-event handler so OnDestroy can unregister it if the event never
		/// fired.
		/// </summary>
		private Action _onEquipped;
		private GameObject _fingerDrag;

		/// <summary>
		/// The rect is captured once here and used later as the scroll-cell centre. _idPrefix is
		/// saved before RegisterComponent appends its suffix, which lets ResetId rebuild the id.
		/// </summary>
		private void Start()
		{
			_button = GetComponentInChildren<UnityEngine.UI.Button>();
			_canvasGroup = GetComponent<CanvasGroup>();
			_rect = GetComponent<RectTransform>().rect;

			_currentScale = transform.localScale;

			_idPrefix = Id;

			RegisterComponent();
		}

		private void Update()
		{
			if(transform.position != _currentPosition || transform.localScale != _currentScale)
			{
				_currentPosition = transform.position;
				_currentScale = transform.localScale;
			}

			// Repositions the arrow every frame so it follows a moving target. _data is always set
			// here, because only ShowInstruction creates _arrow.
			if(_arrow != null && _data.ShowArrow)
			{
				SetArrowPosition();
			}
		}

		/// <summary>
		/// Re-registers under a freshly built id, for example "Slot_7" becomes "Slot" and then
		/// "Slot_9" if the card changed. The old id is unregistered first so the manager does not
		/// keep a stale entry.
		/// </summary>
		public void ResetId()
		{
			FtueManager.Instance.UnregisterComponent(Id);

			Id = _idPrefix;

			RegisterComponent();
		}

		public void ShowInstruction(FTEData data)
		{
			_data = data;

			if(_canvasGroup != null)
			{
				// Lets this element ignore parent CanvasGroup alpha and interactable settings
				// while highlighted; OnAction and OnDestroy reset it.
				_canvasGroup.ignoreParentGroups = true;
			}

			if(_button != null)
			{
				// A world ability with a button completes on the equipped event and shows a
				// drag-finger prefab, with a separate one for companion cards. Other buttons
				// complete on click.
				if(this.GetComponent<AbilityBase>() != null && WorldObject)
				{
					var dragger = this.GetComponent<AbilityBase>();

					GameObject fingerDrag;

					if(dragger.GetCardData().GetCardType() == ICardType.COMPANION)
					{
						fingerDrag = UIManager.LoadPrefab("UI/16.0_FTUE/TutorialFinger_Companion", true, true, AssetStorage.TEMPORARY);
					}
					else
					{
						fingerDrag = UIManager.LoadPrefab("UI/16.0_FTUE/TutorialFinger", true, true, AssetStorage.TEMPORARY);
					}

					WindowsManager.Instance.AddToCanvas(fingerDrag, UILayer.SCREEN);
					_fingerDrag = fingerDrag;

					// Declared as null first so the lambda can refer to itself when unregistering.
					Action onEvent = null;

					onEvent = () =>
					{
						GameObject.Destroy(fingerDrag);
						GameEventsManager.Instance.UnregisterListener("FTE_ABILITY_EQUIPPED", onEvent);
						_onEquipped = null;

						OnAction();
					};

					GameEventsManager.Instance.RegisterListener("FTE_ABILITY_EQUIPPED", onEvent);
					_onEquipped = onEvent;
				}
				else
				{
					_button.onClick.AddListener(OnAction);

					// World buttons get their own Canvas and GraphicRaycaster; the flags record
					// which of these were added here.
					if(WorldObject)
					{
						_canvas = GetComponent<Canvas>();

						if(_canvas == null)
						{
							_canvas = gameObject.AddComponent<Canvas>();
							_canvasAdded = true;
						}

						_rayCaster = GetComponent<UnityEngine.UI.GraphicRaycaster>();

						if(_rayCaster == null)
						{
							_rayCaster = gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
							_rayCasterAdded = true;
						}
					}
				}
			}
			else
			{
				FtueManager.Instance.RegisterScreenAction(OnAction);
			}

			if(_data.ShowMask)
			{
				_mask = UIManager.LoadPrefab("UI/16.0_FTUE/FTEDimmer", true, true, AssetStorage.TEMPORARY);

				if(WorldObject)
				{
					var canvasScaler = GetComponentInParent<UnityEngine.UI.CanvasScaler>();

					if(canvasScaler != null)
					{
						_mask.transform.SetParent(canvasScaler.transform, false);
					}
				}
				else
				{
					// Screen targets put the mask on the dialogue layer as its first sibling, so
					// it draws beneath that layer's other content.
					WindowsManager.Instance.AddToCanvas(_mask, UILayer.DIALOGUE);

					_mask.transform.SetAsFirstSibling();
				}

				_canvas = GetComponent<Canvas>();

				if(_canvas == null)
				{
					_canvas = gameObject.AddComponent<Canvas>();
					_canvasAdded = true;
				}

				_prevOverrideSorting = _canvas.overrideSorting;
				_prevSortingOrder = _canvas.sortingOrder;

				_canvas.overrideSorting = true;
				// The target uses order 3 and the arrow uses 5 in SetArrowPosition, which keeps
				// the arrow drawn above the highlighted target.
				_canvas.sortingOrder = 3;

				_rayCaster = GetComponent<UnityEngine.UI.GraphicRaycaster>();

				if(_rayCaster == null)
				{
					_rayCaster = gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
					_rayCasterAdded = true;
				}
			}

			// Button targets use the finger prefab named in the data, falling back to
			// FTE_finger_right when the name is empty or the load returns null. Non-button targets
			// use the generic arrow.
			if(_data.ShowArrow)
			{
				if(_button != null)
				{
					if(!string.IsNullOrEmpty(_data.PrefabToLoad))
					{
						_arrow = UIManager.LoadPrefab("UI/16.0_FTUE/" + _data.PrefabToLoad, true, true, AssetStorage.TEMPORARY);
					}

					if(_arrow == null)
					{
						_arrow = UIManager.LoadPrefab("UI/16.0_FTUE/FTE_finger_right", true, true, AssetStorage.TEMPORARY);
					}
				}
				else
				{
					_arrow = UIManager.LoadPrefab("UI/Widgets/FtueArrow", true, true, AssetStorage.TEMPORARY);
				}

				WindowsManager.Instance.AddToCanvas(_arrow, UILayer.DIALOGUE);

				SetArrowPosition();
			}
		}

		private void RegisterComponent()
		{
			// If the card component has no card data yet, this returns without registering at all.
			// A target with neither a card nor an enemy component registers under Id unchanged.
			var cardData = GetComponent<AbilityBase>();
			var enemyData = GetComponent<EnemyUIController>();

			if(cardData != null)
			{
				if(cardData.GetCardData() == null)
				{
					return;
				}

				Id += "_" + cardData.GetCardData().Id();
			}
			else if(enemyData != null)
			{
				Id += "_" + enemyData.ID;
			}

			FtueManager.Instance.RegisterComponent(Id, this);
		}

		private void SetArrowPosition()
		{
			// A scroll-view cell uses the centre of the rect captured at Start, converted to world
			// space; other screen targets use their pivot.
			if(WorldObject)
			{	
				_arrow.transform.position = WindowsManager.Instance.SuperCamToUICam(transform.position);
			}
			else if(GetComponent<ScrollViewCell>() != null)
			{
				_arrow.transform.position = GetComponent<RectTransform>().TransformPoint(_rect.center);
			}
			else
			{
				_arrow.transform.position = transform.position;
			}

			//NOTE: The rot is counterclockwise from horizontal, so we need to flip it
			_arrow.transform.eulerAngles = new Vector3(0, 0, 360 - _data.rotation);

			// The offset uses x = sin and y = cos, so the angle runs from straight up. With
			// rotation 90 and radius 100, the offset is (100, 0) and the z angle is 270.
			var rotation = Mathf.Deg2Rad * _data.rotation;

			_arrow.transform.position += new Vector3(Mathf.Sin(rotation) * _data.radius, Mathf.Cos(rotation) * _data.radius, 0);

			if(_data.ShowMask)
			{
				_arrowCanvas = _arrow.GetComponent<Canvas>();

				if(_arrowCanvas == null)
				{
					_arrowCanvas = _arrow.AddComponent<Canvas>();
				}

				_arrowCanvas.overrideSorting = true;
				_arrowCanvas.sortingOrder = 5;
			}
		}

		/// <summary>
		/// Tears down everything ShowInstruction set up and only then reports the id to
		/// FtueManager.
		/// </summary>
		private void OnAction()
		{
			if(_button != null)
			{
				// A disabled world button (other than a dragged card) does not advance the step,
				// and its listener stays registered.
				if(WorldObject && !_button.interactable && GetComponent<AbilityBase>() == null)
				{
					return;
				}
			}
				
			if(_arrow != null)
			{
				Destroy(_arrow);
			}

			if(_button != null)
			{
				_button.onClick.RemoveListener(OnAction);
			}
			else
			{
				FtueManager.Instance.UnregisterScreenAction(OnAction);
			}

			if(_canvasGroup != null)
			{
				_canvasGroup.ignoreParentGroups = false;
			}

			if(_mask != null)
			{
				Destroy(_mask);
			}

			if(_rayCaster != null && _rayCasterAdded)
			{
				Destroy(_rayCaster);
				_rayCasterAdded = false;
			}

			if(_arrowCanvas != null)
			{
				Destroy(_arrowCanvas);
			}

			// A canvas added here is destroyed. A pre-existing one gets its sorting restored only
			// if the mask path changed it; the world-button path never touched its sorting.
			if(_canvas != null)
			{
				if(_canvasAdded)
				{
					Destroy(_canvas);
					_canvasAdded = false;
				}
				else if(_data.ShowMask)
				{
					_canvas.overrideSorting = _prevOverrideSorting;
					_canvas.sortingOrder = _prevSortingOrder;
				}
			}

			FtueManager.Instance.OnComponentAction(Id);
		}

		private void OnDestroy()
		{
			FtueManager.Instance.UnregisterComponent(Id);

			if(_arrow != null)
			{
				Destroy(_arrow);
			}

			if(_mask != null)
			{
				Destroy(_mask);
			}

			if(_fingerDrag != null)
			{
				Destroy(_fingerDrag);
			}

			if(_onEquipped != null)
			{
				GameEventsManager.Instance.UnregisterListener("FTE_ABILITY_EQUIPPED", _onEquipped);
				_onEquipped = null;
			}

			// A screen action exists only if ShowInstruction ran (so _data is set) for a target
			// without a button.
			if(_button == null && _data != null)
			{
				FtueManager.Instance.UnregisterScreenAction(OnAction);
			}

			if(_canvasGroup != null)
			{
				_canvasGroup.ignoreParentGroups = false;
			}
		}
	}
}
