namespace UI {
	/*
	 * Every popup that shows status of the battle
	 * must implement this interface so the popup
	 * can be correctly updated with current status
	 * when the user opens it mid-battle.
	 */
	public interface IBattleInfoPopup {
		/// <summary>
		/// Popups may open at any point mid-battle, so refresh fully from current state.
		/// </summary>
		void UpdateStatus();		
	}

}
