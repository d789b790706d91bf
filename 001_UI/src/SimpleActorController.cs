using UnityEngine;

/// <summary>
/// Base of the simple scene actors outside battle (the hub tree). Unlike ActorController they have
/// no stats, abilities or turns; a subclass drives its own Animator and effects.
/// </summary>
public abstract class SimpleActorController : MonoBehaviour
{
}
