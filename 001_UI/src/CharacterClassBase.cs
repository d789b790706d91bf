/*
 * Turns battle actor events into virtual hooks that per-character class components override. Init
 * binds the component to one ActorController. It registers the component as that actor's listener
 * and subscribes OtherActorEvent to the static OnAnyActorEvent, and OnDestroy undoes both.
 * OnActorEvent switches on the event kind and calls the matching hook. OtherActorEvent covers
 * ability start, ability completion and kills of other actors. Two static switches map a
 * ClassTypes value either to a subclass's mandatory ability id or to a new subclass component on a
 * GameObject, with empty-string and GenericClass fallbacks.
 */
using UI;
using UnityEngine;
using UnityEngine.Events;

public class CharacterClassBase : MonoBehaviour, IBattleActorListener
{
    /// <summary>
    /// Special cap returned by GetMaxSpecial unless a subclass overrides it.
    /// </summary>
    private const int DEFAULT_MAX_SPECIAL = 3;
    private const string DEFAULT_MANDATORY_ABILITY = "";

    /// <summary>
    /// Actor this class component serves; set only by Init, and left null when Init receives null.
    /// </summary>
    public ActorController Target { get; private set; }

    /// <summary>
    /// Subclasses call this first and then set up their special meter. On null it returns before
    /// registering or subscribing, so Target stays null.
    /// </summary>
    public virtual void Init(ActorController a)
    {
        if (a == null)
        {
            return;
        }
        Target = a;
        Target.RegisterActorEventHandlers(this);
        ActorController.OnAnyActorEvent += OtherActorEvent;
    }

    public virtual void TurnReady()
    {
    }

    public virtual void TurnComplete()
    {
    }

    public virtual void AbilityCompleted(AbilityController ability)
    {
    }

    public virtual void AbilityStarted(AbilityController ability)
    {
    }

    /// <summary>
    /// Base defaults: no special can be activated, no ability counts as special, every ability is
    /// usable, and the cap is DEFAULT_MAX_SPECIAL.
    /// </summary>
    public virtual bool CanActivateSpecial()
    {
        return false;
    }

    public virtual bool AbilityHasSpecial(AbilityController ability)
    {
        return false;
    }

    public virtual bool CanUseAbility(AbilityController ability)
    {
        return true;
    }

    public virtual int GetMaxSpecial()
    {
        return DEFAULT_MAX_SPECIAL;
    }

    public virtual void OtherActorAbilityStarted(ActorController a, AbilityController ability)
    {
    }

    public virtual void OtherActorAbilityCompleted(ActorController a, AbilityController ability)
    {
    }

    public virtual void OnDamaged(ActorController a, ActorController.ActorEventArgs args)
    {
    }

    public virtual void OnBlocked(ActorController a, ActorController.ActorEventArgs args)
    {
    }

    public virtual void OnOtherActorKilled(ActorController a)
    {
    }

    /// <summary>
    /// Entry point for events registered through Target. When a is not Target, the event is also
    /// passed to OtherActorEvent and the switch below still runs, so the own-actor hooks can fire
    /// for that call too. Kinds without a case here, KILLED among them, are ignored by this switch.
    /// </summary>
    public void OnActorEvent(ActorController a, ActorController.ActorEventArgs args)
    {
        if (a == null)
        {
            return;
        }
        if (a != Target)
        {
            OtherActorEvent(a, args);
        }
        switch (args.ActorEvent)
        {
            case ActorController.ActorEvents.ABILITY_COMPLETED:
                {
                    AbilityCompleted(args.Ability);
                    break;
                }
            case ActorController.ActorEvents.TURN_READY:
                {
                    TurnReady();
                    break;
                }
            case ActorController.ActorEvents.TURN_COMPLETED:
                {
                    TurnComplete();
                    break;
                }
            case ActorController.ActorEvents.ABILITY_STARTED:
                {
                    AbilityStarted(args.Ability);
                    break;
                }
            case ActorController.ActorEvents.DAMAGED:
                {
                    OnDamaged(a, args);
                    break;
                }
            case ActorController.ActorEvents.BLOCKED:
                {
                    OnBlocked(a, args);
                    break;
                }
        }
    }

    /// <summary>
    /// Receives other-actor events both from OnActorEvent and from the static OnAnyActorEvent
    /// subscription. Only ABILITY_STARTED, ABILITY_COMPLETED and KILLED are forwarded, and a null
    /// actor is ignored.
    /// </summary>
    public void OtherActorEvent(ActorController a, ActorController.ActorEventArgs args)
    {
        if (a == null)
        {
            return;
        }
        switch (args.ActorEvent)
        {
            case ActorController.ActorEvents.ABILITY_STARTED:
                {
                    OtherActorAbilityStarted(a, args.Ability);
                    break;
                }
            case ActorController.ActorEvents.ABILITY_COMPLETED:
                {
                    OtherActorAbilityCompleted(a, args.Ability);
                    break;
                }
            case ActorController.ActorEvents.KILLED:
                {
                    OnOtherActorKilled(a);
                    break;
                }
        }
    }

    /// <summary>
    /// Returns the MANDATORY_ABILITY constant of the subclass matching c; a class type without a
    /// case returns string.Empty.
    /// </summary>
    public static string GetMandatoryAbilityForClass(GameplayCommon.ClassTypes c)
    {
        switch (c)
        {
            case GameplayCommon.ClassTypes.SCARECROW:
                {
                    return ScarcrowClass.MANDATORY_ABILITY;
                }
            case GameplayCommon.ClassTypes.OPHELIA:
                {
                    return OpheliaClass.MANDATORY_ABILITY;
                }
            case GameplayCommon.ClassTypes.TINMAN:
                {
                    return TinmanClass.MANDATORY_ABILITY;
                }
            case GameplayCommon.ClassTypes.LION:
                {
                    return LionClass.MANDATORY_ABILITY;
                }
            case GameplayCommon.ClassTypes.JACK:
                {
                    return JackClass.MANDATORY_ABILITY;
                }
        }
        return string.Empty;
    }

    /// <summary>
    /// Adds the subclass component matching c to t and returns it; any other class type gets a
    /// GenericClass. Target stays null on the result until Init is called with an actor.
    /// </summary>
    public static CharacterClassBase ConstructCharacterClass(GameplayCommon.ClassTypes c, GameObject t)
    {
        switch (c)
        {
            case GameplayCommon.ClassTypes.SCARECROW:
                {
                    return t.AddComponent<ScarcrowClass>();
                }
            case GameplayCommon.ClassTypes.OPHELIA:
                {
                    return t.AddComponent<OpheliaClass>();
                }
            case GameplayCommon.ClassTypes.JACK:
                {
                    return t.AddComponent<JackClass>();
                }
            case GameplayCommon.ClassTypes.LION:
                {
                    return t.AddComponent<LionClass>();
                }
            case GameplayCommon.ClassTypes.TINMAN:
                {
                    return t.AddComponent<TinmanClass>();
                }
        }
        return t.AddComponent<GenericClass>();
    }

    /// <summary>
    /// Unity calls this when the component is destroyed. Because OnAnyActorEvent is static, it
    /// would otherwise keep invoking this component's OtherActorEvent. Removing a handler that was
    /// never added is a no-op in C#.
    /// </summary>
    public void OnDestroy()
    {
        if (Target != null)
        {
            Target.UnregisterActorEventHandlers(this);
        }
        ActorController.OnAnyActorEvent -= OtherActorEvent;
    }
}
