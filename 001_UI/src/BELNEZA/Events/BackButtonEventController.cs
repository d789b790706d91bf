/*
 * Passes a back-button press on to the button component on the same object by invoking its click,
 * and keeps itself in the shared back-button list while enabled. Whether it leaves that list on
 * disable can be set, and it always leaves the list on destroy.
 */
using UnityEngine;

using UI;
namespace BELNEZA.Events
{
	public class BackButtonEventController : MonoBehaviour
	{
		private ButtonBaseController _buttonController;
		private bool _unregisterOnDisable = true;

		private void Awake()
		{
			_buttonController = GetComponent<ButtonBaseController>();
		}

		private void OnEnable()
		{
			BackButtonEventManager.Instance.RegisterBackButton(this);
		}

		private void OnDisable()
		{
			// When this is false, a disabled controller stays registered and keeps its place in
			// the list, so it can still receive the press.
			if (_unregisterOnDisable)
			{
				BackButtonEventManager.Instance.UnregisterBackButton(this);
			}
		}
		
		
		public void OnBackButtonEvent()
		{
			if (_buttonController != null && _buttonController.enabled)
			{
				_buttonController.Button.onClick.Invoke();
			}
		}
		
		public void SetUnregisterOnDisable(bool unregister)
		{
			_unregisterOnDisable = unregister;
			
			// If this flag is set to true, then we need to unregister now if we're not enabled
			if (unregister && !gameObject.activeInHierarchy)
			{
				BackButtonEventManager.Instance.UnregisterBackButton(this);
			}
		}

		private void OnDestroy()
		{
			BackButtonEventManager.Instance.UnregisterBackButton(this);
		}
	}
}
