using System.Collections.Generic;
using BridaRio;

/// <summary>
/// Something that produces output actions (an ability or a property). OutputManager asks it for
/// the actions against a list of targets and for the id under which each action is stored.
/// </summary>
public interface IOutputActivator
{
	List<OutputManager.OutputAction> CreateOutputActionSet( List<ActorController> targets, IConditional initiator, bool forceHit );
	string GetOutputActionID( int primaryID, int secondaryID );
	ActorController GetSourceActor();
}
