/*
 * Lion's class logic. The special meter is courage from 0 to MAX_COURAGE, and the lion_couragegain
 * ability is re-applied whenever courage may have changed. Courage rises by each completed
 * ability's SpecialAdd and by COURAGE_KILL_GAIN when another actor is killed. It falls by
 * COURAGE_HIT_LOSS when Lion is damaged or blocks while it is not the current-turn actor.
 * CanActivateSpecial is always false, so abilities never spend courage, and TurnReady shows a
 * callout while courage is at the cap.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class LionClass : CharacterClassBase
{
    public const string MANDATORY_ABILITY = "lion_courageousclaw";
    public const string MAX_LOC = "ID_CHARACRER_MAX_SPECIAL_LION";
    public const string SPECIAL_ICON = "special_lion";
    private const string COURAGE_ABILITY_ID = "lion_couragegain";
    private const int MAX_COURAGE = 5;
    private const int STARTING_COURAGE = 0;
    private const int COURAGE_HIT_LOSS = 1;
    private const int COURAGE_KILL_GAIN = 2;

    /// <summary>
    /// Courage is set straight to STARTING_COURAGE, and the bonus is applied at once.
    /// </summary>
    public override void Init(ActorController a)
    {
        base.Init(a);
        if (a != null)
        {
            a.SetSpecial(STARTING_COURAGE);
            UpdateCourageBonus();
        }
    }

    public override void TurnReady()
    {
        UpdateCourageBonus();
        if (Target.CurrentSpecial >= GetMaxSpecial())
        {
            MaxCallout();
        }
    }

    public override void TurnComplete()
    {
    }

    public override void AbilityCompleted(AbilityController ability)
    {
        if (ability == null || Target == null)
        {
            return;
        }
        // CanActivateSpecial always returns false here, so this always takes the FillSpecial
        // branch.
        if (CanActivateSpecial())
        {
            Target.UseSpecial((int)ability.AbilityBase.GetAbilityData().SpecialCost);
        }
        else
        {
            Target.FillSpecial(ability.AbilityBase.GetAbilityData().SpecialAdd);
        }
        UpdateCourageBonus();
    }

    /// <summary>
    /// Hits taken while Lion is the current-turn actor cost no courage. Example: at 3 courage, a
    /// hit during another actor's turn passes 1 to UseSpecial and the bonus is refreshed.
    /// </summary>
    public override void OnDamaged(ActorController a, ActorController.ActorEventArgs args)
    {
        if (Target == null || Target == ActorController.CurrentTurn)
        {
            return;
        }
        LoseCourage();
    }

    /// <summary>
    /// Blocking costs courage under the same turn rule as being damaged.
    /// </summary>
    public override void OnBlocked(ActorController a, ActorController.ActorEventArgs args)
    {
        if (Target == null || Target == ActorController.CurrentTurn)
        {
            return;
        }
        LoseCourage();
    }

    /// <summary>
    /// Reached through OtherActorEvent for KILLED; each kill of another actor passes 2 to
    /// FillSpecial.
    /// </summary>
    public override void OnOtherActorKilled(ActorController a)
    {
        if (a != Target)
        {
            Target.FillSpecial(COURAGE_KILL_GAIN);
            UpdateCourageBonus();
        }
    }

    public override bool CanActivateSpecial()
    {
        return false;
    }

    public override bool AbilityHasSpecial(AbilityController ability)
    {
        if (ability == null)
        {
            return false;
        }
        return (int)ability.AbilityBase.GetAbilityData().SpecialCost > 0;
    }

    public override int GetMaxSpecial()
    {
        return MAX_COURAGE;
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

    private void LoseCourage()
    {
        Target.UseSpecial(COURAGE_HIT_LOSS);
        UpdateCourageBonus();
    }

    /// <summary>
    /// Removes every active property whose parent is the courage ability, then activates it again,
    /// so only the newest activation's properties remain. Iterating a copy lets RemoveProperty run
    /// inside the loop.
    /// </summary>
    private void UpdateCourageBonus()
    {
        if (Target == null || Target.PropertiesControl == null)
        {
            return;
        }
        AbilityController ability = Target.GetAbility(COURAGE_ABILITY_ID);
        if (ability != null)
        {
            List<ActorPropertiesControl.ActiveProperty> activeProperties = new List<ActorPropertiesControl.ActiveProperty>(Target.PropertiesControl.GetAllProperties());
            foreach (var property in activeProperties)
            {
                if (property == null || property.Property == null)
                {
                    continue;
                }
                var castedProperty = property.Property.Parent as AbilityController;
                if (castedProperty == null || castedProperty != ability)
                {
                    continue;
                }
                Target.PropertiesControl.RemoveProperty(property);
            }
            var config = new AbilityController.Config(Target, null);
            ability.Activate(config);
        }
    }
}
