/*
 * Scarecrow's class logic. The special meter is supercharge, capped at MAX_SUPERCHARGE, and the
 * scarecrow_focus ability is re-applied at setup, on each TurnReady and after each completed
 * ability. While the meter equals the cap, a completed ability spends its SpecialCost; otherwise
 * it adds its SpecialAdd.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class ScarcrowClass : CharacterClassBase
{
    public const string MANDATORY_ABILITY = "scarecrow_spellblast";
    public const string MAX_LOC = "ID_CHARACRER_MAX_SPECIAL_SCARECROW";
    public const string SPECIAL_ICON = "special_scarecrow";
    private const string FOCUS_ABILITY_ID = "scarecrow_focus";
    private const int MAX_SUPERCHARGE = 3;

    public override void Init(ActorController a)
    {
        base.Init(a);
        if (a != null)
        {
            // Passes the cap to UseSpecial at start, then applies focus once.
            a.UseSpecial(MAX_SUPERCHARGE);
            UpdateSupercharge();
        }
    }

    public override void TurnReady()
    {
        UpdateSupercharge();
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
        // Example: at 2 supercharge, an ability with SpecialAdd 1 passes 1 to FillSpecial. If the
        // meter then reads 3, the callout fires, and the next completed ability at 3 spends its
        // SpecialCost instead.
        if (CanActivateSpecial())
        {
            Target.UseSpecial((int)ability.AbilityBase.GetAbilityData().SpecialCost);
        }
        else
        {
            Target.FillSpecial(ability.AbilityBase.GetAbilityData().SpecialAdd);
        }
        UpdateSupercharge();
        // The callout repeats after every completion that leaves the meter at or above the cap.
        if (Target.CurrentSpecial >= MAX_SUPERCHARGE)
        {
            MaxCallout();
        }
    }

    public override bool CanActivateSpecial()
    {
        if (Target == null)
        {
            return false;
        }
        // Requires exactly the cap, not at least the cap.
        return Target.CurrentSpecial == MAX_SUPERCHARGE;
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
        return MAX_SUPERCHARGE;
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
    /// Clears every active property whose parent is the focus ability before activating it again,
    /// so only the newest activation's properties remain. The loop runs over a copy so
    /// RemoveProperty can change the underlying collection.
    /// </summary>
    private void UpdateSupercharge()
    {
        if (Target == null || Target.PropertiesControl == null)
        {
            return;
        }
        AbilityController ability = Target.GetAbility(FOCUS_ABILITY_ID);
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
