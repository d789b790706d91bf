/// <summary>
/// Receives the id of the ability card the player selects on the battle HUD.
/// </summary>
public interface IBattleHUDInputListener
{
	void OnAbilitySelected( string id );
}
