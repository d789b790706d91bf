/*
 * Lists the abilities of a character's class from the ability table, and resolves the character's
 * hidden abilities by name.
 */
using System;
using System.Collections.Generic;

namespace BELNEZA.Client.Gamedata
{
    public class AbilityWrapper : BaseGameData<AbilityData, String>
    {
        public List<AbilityData> GetCharacterAbilities(CharacterData character)
        {
            var abilities = new List<AbilityData>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Class == character.ClassType)
                {
                    abilities.Add(Items[i]);
                }
            }

	        // Outside the tutorial, innate abilities move to the front and the rest are ordered by
	        // mana cost, lowest first. List.Sort is not stable, so abilities with equal costs keep
	        // no set order.
	        if (!FTE.FtueManager.Instance.InTutorial && abilities.Count > 0)
			{
		        var innates = new List<AbilityData>();
		        for (int i = abilities.Count - 1; i >= 0; i--)
		        {
					if (abilities[i].ActivationType == GameplayCommon.ActivationTypes.INNATE)
		            {
						innates.Add(abilities[i]);
						abilities.RemoveAt(i);
		            }
		        }

		        abilities.Sort((AbilityData a, AbilityData b) => { return a.ManaCost.GetValue().CompareTo(b.ManaCost.GetValue()); });
		        // innates was filled walking backwards, and each is inserted at 0, which restores
		        // table order: innates A then C are collected as [C, A] and end up as A, C at the
		        // front.
		        for (int i = 0; i < innates.Count; i++)
		        {
			        abilities.Insert(0, innates[i]);
		        }
			}

            return abilities;
        }

        public List<AbilityData> GetCharacterHiddenAbilities(CharacterData character)
        {
            var abilities = new List<AbilityData>();
            if (character.HiddenAbilities == null)
                return abilities;
            foreach (string name in character.HiddenAbilities)
            {
                abilities.Add(FindByPK(name));
            }
            return abilities;
        }
    }
}
