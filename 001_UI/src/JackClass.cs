/*
 * Jack's class logic. The special meter counts up to THORNS_COUNT, and the thorns ability is
 * re-applied after each ability. Reaching the cap swaps the mandatory ability card for the
 * empowered one, and _showingAwakenAbility records that swap. While it is set, completed abilities
 * spend special instead of adding it, and completing the empowered ability spends the meter and
 * swaps back. AbilityCompleted drives this cycle, using UpdateThorns to refresh the passive and
 * trigger the swap.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class JackClass : CharacterClassBase
{
    public const string MANDATORY_ABILITY = "jack_vinewhip";
    public const string EMPOWERED_ABILITY = "jack_thornblast";
    public const string MAX_LOC = "ID_CHARACRER_MAX_SPECIAL_JACK";
    public const string SPECIAL_ICON = "special_jack";
    private const string THORNS_ABILITY_ID = "jack_thorns";
    private const int THORNS_COUNT = 5;
    /// <summary>
    /// True while the empowered ability is equipped in place of the mandatory one;
    /// CanActivateSpecial returns this flag.
    /// </summary>
    private bool _showingAwakenAbility;

    /// <summary>
    /// Passes the full thorns count to UseSpecial at start, then applies thorns once.
    /// </summary>
    public override void Init(ActorController a)
    {
        base.Init(a);
        if (a != null)
        {
            a.UseSpecial(THORNS_COUNT);
            UpdateThorns();
        }
    }

    public override void AbilityCompleted(AbilityController ability)
    {
        if (ability == null || Target == null)
        {
            return;
        }
        // Outside the empowered state, an ability adds its SpecialAdd; inside it, the ability's
        // SpecialCost is spent. For example, at 4 special an ability with SpecialAdd 1 passes 1 to
        // FillSpecial, and if the meter then reads 5, UpdateThorns equips the empowered ability.
        if (CanActivateSpecial())
        {
            Target.UseSpecial((int)ability.AbilityBase.GetAbilityData().SpecialCost);
        }
        else
        {
            Target.FillSpecial(ability.AbilityBase.GetAbilityData().SpecialAdd);
        }
        if (!_showingAwakenAbility)
        {
            UpdateThorns();
        }
        else if (ability.name == EMPOWERED_ABILITY)
        {
            EquipInnateAbility();
        }
        // The callout fires on every completion that leaves the meter at or above the cap.
        if (Target.CurrentSpecial >= THORNS_COUNT)
        {
            MaxCallout();
        }
    }

    public override bool CanActivateSpecial()
    {
        return _showingAwakenAbility;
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
        return THORNS_COUNT;
    }

    /// <summary>
    /// Sets the flag first, so CanActivateSpecial is true for the next completed ability; the HUD
    /// card is swapped before the equipment change.
    /// </summary>
    private void EquipEmpoweredAbility()
    {
        _showingAwakenAbility = true;
        BattleManager.Instance.BattleHud.SwapAbilityCard(Target.GetAbility(MANDATORY_ABILITY), Target.GetAbility(EMPOWERED_ABILITY));
        Target.UnEquipAbility(Target.GetAbility(MANDATORY_ABILITY));
        Target.EquipAbility(Target.GetAbility(EMPOWERED_ABILITY));
    }

    /// <summary>
    /// Clears the flag and passes the full cap to UseSpecial, then swaps the empowered card and
    /// equipment back to the mandatory ability.
    /// </summary>
    private void EquipInnateAbility()
    {
        _showingAwakenAbility = false;
        Target.UseSpecial(GetMaxSpecial());
        BattleManager.Instance.BattleHud.SwapAbilityCard(Target.GetAbility(EMPOWERED_ABILITY), Target.GetAbility(MANDATORY_ABILITY));
        Target.UnEquipAbility(Target.GetAbility(EMPOWERED_ABILITY));
        Target.EquipAbility(Target.GetAbility(MANDATORY_ABILITY));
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
    /// Removes every active property whose parent is the thorns ability, then activates that
    /// ability again with no extra target, so only the newest activation's properties remain. The
    /// loop runs over a copy so RemoveProperty can run inside it. The cap check below runs even
    /// when the actor has no thorns ability.
    /// </summary>
    private void UpdateThorns()
    {
        if (Target == null || Target.PropertiesControl == null)
        {
            return;
        }
        AbilityController ability = Target.GetAbility(THORNS_ABILITY_ID);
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
        if (Target.CurrentSpecial >= GetMaxSpecial())
        {
            EquipEmpoweredAbility();
        }
    }
}
