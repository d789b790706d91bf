/*
 * Supplies a ScrollView with one cell per companion ability. Either Init overload fills the list,
 * from an actor's ability controllers in battle or from a companion's own list, but only while the
 * list is empty; every call then marks the view dirty. The scroll view calls back through
 * IScrollViewDelegate for the count, a single shared cell prefab path, and cell setup, where an
 * icon family ID is derived when the ability has none.
 */
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client.Model;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;

namespace UI
{
	public class CompanionAbilitiesScrollView : MonoBehaviour, IScrollViewDelegate
	{
		// Component references
		[SerializeField]
		private ScrollView _ScrollView;

		// Card information
		private List<Ability> _companionAbilities = new List<Ability>();

		private void Awake()
		{
			// Registered in Awake so the scroll view asks this object for count and cells.
			this._ScrollView.Delegate = this;
		}

		public void Init(ActorController actorController)
		{
			if (actorController == null)
			{
				return;
			}

			// Because filling happens only when empty, a later Init with a different actor keeps
			// the abilities already listed.
			if (this._companionAbilities == null || this._companionAbilities.Count == 0)
			{
				// Initialize the abilities ScrollView
				foreach (AbilityController ability in actorController.AbilityControllers)
				{
					// The range string is computed from the controller and stored on its ability
					// base before that base is added.
					ability.AbilityBase.SetTargetRangeString(Ability.GetAbilityTargetRange(ability));
					this._companionAbilities.Add(ability.AbilityBase);
				}
			}

			this._ScrollView.SetDirty();
		}

		public void Init(Companion companion)
		{
			if (companion == null)
			{
				return;
			}

			if (this._companionAbilities == null || this._companionAbilities.Count == 0)
			{
				// Initialize the companion's abilities
				this._companionAbilities = companion.GetCompanionAbilities();
			}

			this._ScrollView.SetDirty();
		}

		#region IScrollViewDelegate
		int IScrollViewDelegate.CellCount()
		{
			return this._companionAbilities.Count;
		}

		string IScrollViewDelegate.GetCellPath(int index)
		{
			return "UI/7.0_Abilities/CompanionAbilityCell";
		}

		void IScrollViewDelegate.SetCell(int index, ScrollViewCell cell)
		{
			CompanionAbilityCell abilityCell = cell.GetComponent<CompanionAbilityCell>();
			if (abilityCell == null)
			{
				return;
			}

			Ability ability = this._companionAbilities[index];

			// Get the icon of the ability
			string familyID = GameplayUtility.GetFirstFamilyID(ability);
			// If it doesn't have a buff then it's an inherent buff
			if (string.IsNullOrEmpty(familyID)) 
			{
				// Example: an ATTACK ability with INT affinity and no family ID gets
				// "affinity_int"; types and affinities not listed here leave familyID null or
				// empty.
				switch (ability.GetAbilityData().AbilityType)
				{
					case GameplayCommon.AbilityTypes.HEAL:
						{
							familyID = "heal";
							break;
						}
					case GameplayCommon.AbilityTypes.SHIELD:
						{
							familyID = "shld";
							break;
						}
					case GameplayCommon.AbilityTypes.ATTACK:
						{
							switch (ability.GetAbilityData().AffinityType)
							{
								case GameplayCommon.AffinityTypes.STR:
									{
										familyID = "affinity_str";
										break;
									}
								case GameplayCommon.AffinityTypes.INT:
									{
										familyID = "affinity_int";
										break;
									}
								case GameplayCommon.AffinityTypes.DEX:
									{
										familyID = "affinity_dex";
										break;
									}
								case GameplayCommon.AffinityTypes.ARM:
									{
										familyID = "affinity_arm";
										break;
									}
							}
							break;
						}
				}
			}

			// familyID may still be null or empty here and is passed on as is.
			abilityCell.Init(familyID, ability.LocalizedName(), ability.LocalizedDescription(), ability.TargetType());
        }
		#endregion
	}
}
