/// <summary>
/// Receives the events an actor posts (damage, turns, abilities started, ...). Registered through
/// ActorController.RegisterActorEventHandlers.
/// </summary>
public interface IBattleActorListener
{
	void OnActorEvent( ActorController a, ActorController.ActorEventArgs args );
}
