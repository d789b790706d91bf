/// <summary>
/// Receives the events an ability posts (activate, hit, move, empower, ...). Registered through
/// AbilityController.RegisterForEvents.
/// </summary>
public interface IAbilityListener
{
	void OnAbilityEvent( AbilityController.AbilityEventArgs args );
}
