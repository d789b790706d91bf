/*
 * Tinman's class logic, where the special meter is oil. Each DAMAGED event adds OIL_PER_HIT, and
 * at TurnReady a meter at or above MAX_OIL is spent in full for MANA_PER_FULL_OIL mana. An ability
 * is usable only when its SpecialCost does not exceed the current oil.
 */
using UnityEngine;
public class TinmanClass : CharacterClassBase
{
    public const string MANDATORY_ABILITY = "tinman_chop";
    public const string MAX_LOC = "ID_CHARACTER_MAX_SPECIAL_TINMAN";
    public const string SPECIAL_ICON = "special_tinman";
    private const int MAX_OIL = 4;
    private const int OIL_PER_HIT = 1;
    private const int MANA_PER_FULL_OIL = 1;
    private int test;

    public override void Init(ActorController a)
    {
        base.Init(a);
        if (a != null)
        {
            a.UseSpecial(MAX_OIL);
        }
    }

    public override void OnDamaged(ActorController actor, ActorController.ActorEventArgs args)
    {
        if (Target == null || actor == null || args == null)
        {
            return;
        }
        Target.FillSpecial(OIL_PER_HIT);
    }

    public override void TurnReady()
    {
        if (Target == null)
        {
            return;
        }
        if (CanActivateSpecial())
        {
            // Spends the whole current amount, even above the cap; for example, 5 oil passes 5 to
            // UseSpecial, then 1 goes to FillMana.
            Target.UseSpecial(Target.CurrentSpecial);
            Target.FillMana(MANA_PER_FULL_OIL);
        }
    }

    public override bool CanActivateSpecial()
    {
        if (Target == null)
        {
            return false;
        }
        return Target.CurrentSpecial >= GetMaxSpecial();
    }

    public override bool CanUseAbility(AbilityController ability)
    {
        if (ability == null || Target == null)
        {
            return false;
        }
        // An ability costing 2 is blocked at 1 oil and allowed at 2.
        return (int)ability.AbilityBase.GetAbilityData().SpecialCost <= Target.CurrentSpecial;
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
        return MAX_OIL;
    }
}
