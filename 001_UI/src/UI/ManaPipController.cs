/*
 * Shows one mana pip in a single state by hiding the on, off and active objects and then enabling
 * the one that matches the state.
 */
using UnityEngine;

namespace UI
{
	public class ManaPipController : MonoBehaviour
	{
		public enum State : int
		{
			ON,
			OFF,
			ACTIVE,
			LOCKED
		}
		
		public GameObject OnState;
		public GameObject OffState;
		public GameObject ActiveState;
		public GameObject LockedState;

		public State CurrentState { get; private set; }

		public void SetState(State state)
		{
			DisableAllStates();

			CurrentState = state; 
			switch (state)
			{
				case State.ON:
					OnState.SetActive(true);
					break;
				case State.OFF:
					OffState.SetActive(true);
					break;
				case State.ACTIVE:
					ActiveState.SetActive(true);
					break;
				// LOCKED only records the state: this class never switches LockedState, so none of
				// the other three objects shows.
				case State.LOCKED:
					break;
				default:
					break;
			}
		}

		private void DisableAllStates()
		{
			OnState.SetActive(false);
			OffState.SetActive(false);
			ActiveState.SetActive(false);
		}
	}
}
