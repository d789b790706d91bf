/// <summary>
/// Receives every actor, ability, property, battle and UI event that BattleManager relays.
/// Registered through BattleManager.RegisterBattleEventHandler.
/// </summary>
public interface IBattleManagerListener
{
	void OnBattleManagerEvent( BattleManager.BattleManagerEventArgs args );
}
