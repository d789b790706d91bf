using UnityEngine;

namespace UI {
	/*
	 * Implement this interface in sibling or child components for the
	 * UI Cards, Deck, Talents or Shop Controller to receive events when the user
	 * engages or leaves each tab.
	 */
	public interface ITabsControllerListener {
		/// <summary>
		/// Both calls receive the tab index, so each listener must check whether it is its own tab.
		/// </summary>
		void OnTabBecameActive(int index);
		void OnTabEnterBackground(int index);
	}
}
