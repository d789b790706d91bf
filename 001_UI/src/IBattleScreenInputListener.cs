/// <summary>
/// Receives the screen touches that BattleInput reports.
/// </summary>
public interface IBattleScreenInputListener
{
	void OnScreenInput( BattleInput.InputData inputData );
	void OnScreenInputDown( BattleInput.InputData inputData );
	void OnScreenInputUp( BattleInput.InputData inputData );
}
