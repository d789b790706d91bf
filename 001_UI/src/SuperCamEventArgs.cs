/// <summary>
/// What SuperCamManager tells its listeners when a sequence starts or completes.
/// </summary>
public class SuperCamEventArgs
{
	public enum EventTypes
	{
		SEQUENCE_STARTED,
		SEQUENCE_COMPLETED,
	}

	public EventTypes EventType;
	public SuperCamSequence Sequence;

	public SuperCamEventArgs(EventTypes eventType, SuperCamSequence sequence)
	{
		EventType = eventType;
		Sequence = sequence;
	}
}

/// <summary>
/// Registered with SuperCamManager.RegisterForEvents to hear about sequences.
/// </summary>
public interface ISuperCamListener
{
	void OnSuperCamEvent(SuperCamEventArgs args);
}
