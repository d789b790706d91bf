/// <summary>
/// Owner of BridaRio triggers; a trigger whose checks all pass calls OnTriggered with the relayed
/// event that fired it.
/// </summary>
public interface ITriggerListener
{
	void OnTriggered( BridaRio.Trigger.TriggerPayload payload );
}
