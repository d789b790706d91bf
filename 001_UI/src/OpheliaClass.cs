/*
 * Ophelia's class logic, a three-stage cycle driven by enemy actions. Each ability started by an
 * actor with a different OwnerID adds FILL_PER_ENEMY_ACTION special. When the meter equals
 * REQUIRED_SPECIAL, the mandatory ability card is swapped for the awaken ability. Completing the
 * awaken ability calls ActivateEmpower, which equips ophelia_blinkstrike for a number of
 * TurnComplete calls read from the awaken ability's first BUFF property. When that count runs out,
 * DeactivateEmpower restores the mandatory ability and the meter is spent, starting the cycle
 * again.
 */
using UI;
using UnityEngine;

public class OpheliaClass : CharacterClassBase
{
    public const string MANDATORY_ABILITY = "ophelia_backalleyblades";
    public const string EMPOWERED_ABILITY = "ophelia_awaken";
    public const string MAX_LOC = "ID_CHARACRER_MAX_SPECIAL_OPHELIA";
    public const string SPECIAL_ICON = "special_ophelia";
    /// <summary>
    /// Set on activation so that the next TurnComplete call is skipped and does not count down.
    /// </summary>
    private bool _recentlyActivated;
    /// <summary>
    /// Remaining empowered TurnComplete calls; counts down from _empoweredDuration.
    /// </summary>
    private int _empowermentLevel;
    /// <summary>
    /// 3 is used when the awaken ability or a BUFF property on it cannot be found.
    /// </summary>
    private int _empoweredDuration = 3;
    /// <summary>
    /// True while the awaken ability is equipped in place of the mandatory one, before empowerment
    /// starts.
    /// </summary>
    private bool _showingAwakenAbility;

    public bool Empowered { get; private set; }

    public override void Init(ActorController a)
    {
        base.Init(a);
        if (a != null)
        {
            // Takes the duration from the first BUFF property of the awaken ability, truncating
            // Duration to int.
            var awakenAbility = AbilityController.GetAbilityController(EMPOWERED_ABILITY);
            if (awakenAbility != null)
            {
                foreach (var property in awakenAbility.PropertyControllers)
                {
                    if (property != null && property.GetPropertyData() != null && property.GetPropertyData().PropertyType == GameplayCommon.PropertyTypes.BUFF)
                    {
                        _empoweredDuration = (int)property.GetPropertyData().Duration;
                        break;
                    }
                }
            }
            else
            {
                Debug.LogError("Ophelia Gameplay Init: Could not find Awaken ability!!");
            }
            // After the duration lookup, the full requirement is passed to UseSpecial to start the
            // meter.
            a.UseSpecial(REQUIRED_SPECIAL);
        }
    }
    private const int FILL_PER_ENEMY_ACTION = 1;
    private const int SPECIAL_USED_PER_TURN = 1;
    private const int REQUIRED_SPECIAL = 5;
    /// <summary>
    /// Limits the ready callout to one showing per charge; DeactivateEmpower resets it.
    /// </summary>
    private bool CalloutShown;

    public override void TurnReady()
    {
        if (CanActivateSpecial() && !CalloutShown)
        {
            MaxCallout();
            CalloutShown = true;
        }
    }


    public override void TurnComplete()
    {
        if (Target == null)
        {
            return;
        }
        if (!Empowered)
        {
            return;
        }
        // Example with duration 3: the call right after activation only clears the flag. The level
        // then goes to 2, 1 and 0 over three more calls, and the third ends empowerment and spends
        // REQUIRED_SPECIAL.
        if (_recentlyActivated)
        {
            _recentlyActivated = false;
            return;
        }
        _empowermentLevel--;
        if (_empowermentLevel <= 0)
        {
            DeactivateEmpower();
            Target.UseSpecial(REQUIRED_SPECIAL);
        }
    }

    public override void OtherActorAbilityStarted(ActorController a, AbilityController ability)
    {
        // Ignores Ophelia's own abilities, actors sharing her OwnerID, and null actors.
        if (a == Target || Target == null || a == null || a.OwnerID == Target.OwnerID)
        {
            return;
        }
        // While empowered, enemy actions add no special and only clear the awaken-card flag.
        if (Empowered)
        {
            if (_showingAwakenAbility)
            {
                _showingAwakenAbility = false;
            }
            return;
        }
        Target.FillSpecial(FILL_PER_ENEMY_ACTION);
        // The meter must equal REQUIRED_SPECIAL exactly, and the flag keeps the swap from
        // repeating on later enemy actions.
        if (CanActivateSpecial() && !_showingAwakenAbility)
        {
            _showingAwakenAbility = true;
            BattleManager.Instance.BattleHud.SwapAbilityCard(Target.GetAbility(MANDATORY_ABILITY), Target.GetAbility(EMPOWERED_ABILITY));
            Target.UnEquipAbility(Target.GetAbility(MANDATORY_ABILITY));
            Target.EquipAbility(Target.GetAbility(EMPOWERED_ABILITY));
        }
    }

    public override void AbilityStarted(AbilityController ability)
    {
        if (ability == null || Target == null)
        {
            return;
        }
    }

    public override void AbilityCompleted(AbilityController ability)
    {
        if (ability == null || Target == null)
        {
            return;
        }
        // Empowerment starts only when the completed ability's id is the awaken ability, the meter
        // is full and empowerment is not already running.
        if (CanActivateSpecial() && !Empowered && ability.AbilityBase.Id == EMPOWERED_ABILITY)
        {
            ActivateEmpower();
        }
    }

    public override bool CanActivateSpecial()
    {
        if (Target == null)
        {
            return false;
        }
        return Target.CurrentSpecial == REQUIRED_SPECIAL;
    }

    public override bool AbilityHasSpecial(AbilityController ability)
    {
        if (ability == null)
        {
            return false;
        }
        // The awaken ability and ophelia_blinkstrike are the only abilities reported as special,
        // whatever their SpecialCost.
        return ability.AbilityBase.Id == EMPOWERED_ABILITY || ability.AbilityBase.Id == "ophelia_blinkstrike";
    }

    public override int GetMaxSpecial()
    {
        return REQUIRED_SPECIAL;
    }

    private void MaxCallout()
    {
        var calloutInfo = new CalloutController.CalloutInfo()
        {
            CalloutText = CalloutController.GetCalloutText(SPECIAL_ICON, MAX_LOC),
            InfoType = CalloutController.CalloutInfo.InfoTypes.BUFF
        };
        Target.CalloutInfo(calloutInfo);
    }

    /// <summary>
    /// The awaken card is replaced by ophelia_blinkstrike here, not by the mandatory ability.
    /// </summary>
    private void ActivateEmpower()
    {
        _empowermentLevel = _empoweredDuration;
        Empowered = true;
        _recentlyActivated = true;
        _showingAwakenAbility = false;
        BattleManager.Instance.BattleHud.SwapAbilityCard(Target.GetAbility(EMPOWERED_ABILITY), Target.GetAbility("ophelia_blinkstrike"));
        Target.UnEquipAbility(Target.GetAbility(EMPOWERED_ABILITY));
        Target.EquipAbility(Target.GetAbility("ophelia_blinkstrike"));
    }

    /// <summary>
    /// Resets all empowerment state and swaps blinkstrike back to the mandatory ability. The HUD
    /// swap is skipped when the battle manager, its HUD or Target is missing.
    /// </summary>
    private void DeactivateEmpower()
    {
        _empowermentLevel = 0;
        Empowered = false;
        _recentlyActivated = false;
        _showingAwakenAbility = false;

        if (BattleManager.Instance != null &&
            BattleManager.Instance.BattleHud != null &&
            Target != null)
        {
            BattleManager.Instance.BattleHud.SwapAbilityCard(Target.GetAbility("ophelia_blinkstrike"), Target.GetAbility(MANDATORY_ABILITY));
        }
        Target.UnEquipAbility(Target.GetAbility("ophelia_blinkstrike"));
        Target.EquipAbility(Target.GetAbility(MANDATORY_ABILITY));

        CalloutShown = false;
    }
}
