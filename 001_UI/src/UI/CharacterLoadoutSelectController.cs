/*
 * Builds the pre-battle loadout view for the selected character: the display panel, companion
 * cards, and ability cards split into an innate row and two alternating rows. Start hands the
 * hero-button strip OnHeroSelected as its callback and the current selection, or refreshes
 * directly when there is no strip. Refresh subscribes to card-popup and card-update events, so an
 * open card popup blocks input on the listed cards and card updates recompute might; OnDestroy
 * unsubscribes. OnHeroSelected changes the selection, rebuilds, then notifies the one callback set
 * through RegisterCharacterSelectedAction.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using UnityEngine;
using System.Collections.Generic;

namespace UI
{
    public class CharacterLoadoutSelectController : MonoBehaviour
    {
        public CharacterDisplayInfoController CharacterDisplayController;
        public SelectCharacterButtonsController SelectCharacterButtonsController;
        public Transform BasicAbilityContainer;
        public Transform TopAbilitiesContainer;
        public Transform BottomAbilitiesContainer;

        /// <summary>
        /// Fixed card slots for companions, filled in order by Refresh.
        /// </summary>
        public AbilityCardButton[] CompanionCards;

        /// <summary>
        /// Holds at most one callback; registering again replaces it.
        /// </summary>
        System.Action<Character> _onSelected;
        /// <summary>
        /// Cards built in the latest Refresh, whose input the card-popup events switch on and off.
        /// </summary>
        private List<AbilityCardButton> _visibleAbilities = new List<AbilityCardButton>();

        void Start()
        {
            if (SelectCharacterButtonsController != null)
            {
                SelectCharacterButtonsController.Init(OnHeroSelected, true, CharacterManager.Instance.SelectedCharacter);
            }
            else
            {
                Refresh();
            }
        }

        public void Refresh()
        {
            Character selectedCharacter = CharacterManager.Instance.SelectedCharacter;

            if (CharacterDisplayController != null)
            {
                CharacterDisplayController.Init(selectedCharacter);
            }

            // All three containers are needed; without them only the display panel updates and no
            // listeners are registered.
            if (BasicAbilityContainer != null && TopAbilitiesContainer != null && BottomAbilitiesContainer != null)
            {
                // Old cards are destroyed before the rebuild; Unity removes them at the end of the
                // frame.
                foreach (Transform child in BasicAbilityContainer.transform)
                {
                    Destroy(child.gameObject);
                }

                foreach (Transform child in TopAbilitiesContainer.transform)
                {
                    Destroy(child.gameObject);
                }

                foreach (Transform child in BottomAbilitiesContainer.transform)
                {
                    Destroy(child.gameObject);
                }

                if(CompanionCards != null && CompanionCards.Length > 0)
                {
                    List<Companion> companions = CharacterManager.Instance.GetCharacterCompanions(selectedCharacter);

                    // Card slots beyond the number of companions are hidden.
                    for (int i = 0; i < CompanionCards.Length; i++)
                    {
                        if(i >= companions.Count)
                        {
                            CompanionCards[i].gameObject.SetActive(false);
                            continue;
                        }

                        CompanionCards[i].gameObject.SetActive(true);
                        Companion comp = companions[i];
                        CompanionCards[i].Init(comp, AbilityBase.CardMode.PRE_BATTLE);
                    }
                }

                _visibleAbilities.Clear();

                // Cards are built only for the abilities in the character's Selected IDs.
                List<Ability> abilities = selectedCharacter.GetAbilitiesFromIds(selectedCharacter.Selected);
                bool switcher = true;
                foreach (Ability item in abilities)
                {
                    GameObject go = UIManager.LoadPrefab("UI/Hud/AbilityCardButton", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                    AbilityCardButton ability = go.GetComponent<AbilityCardButton>();
                    ability.Init(item, AbilityBase.CardMode.PRE_BATTLE);

                    // Innate abilities go to the basic row; the others alternate top, bottom, top,
                    // so non-innate A, B, C land top, bottom, top, and innate cards do not flip
                    // the switcher.
                    if (item.GetAbilityData().ActivationType == GameplayCommon.ActivationTypes.INNATE)
                    {
                        go.transform.SetParent(BasicAbilityContainer, false);
                    }
                    else if (switcher)
                    {
                        go.transform.SetParent(TopAbilitiesContainer, false);
                        switcher = false;
                    }
                    else
                    {
                        go.transform.SetParent(BottomAbilitiesContainer, false);
                        switcher = true;
                    }

                    _visibleAbilities.Add(ability);
                }

                // The listeners are registered here in Refresh and removed in OnDestroy.
                GameEventsManager.Instance.RegisterListener("CARD_POPUP_ENABLED", CardPopupEnabled);
                GameEventsManager.Instance.RegisterListener("CARD_POPUP_DISABLED", CardPopupDisabled);

                GameEventsManager.Instance.RegisterListener("ABILITY_CARD_UPDATED", UpdateCharacterMight);
            }
        }

        public void RegisterCharacterSelectedAction(System.Action<Character> onSelected)
        {
            _onSelected = onSelected;
        }

        public void UnregisterCharacterSelectedAction()
        {
            _onSelected = null;
        }

        /// <summary>
        /// Recomputes might right away but leaves the pulse for the moment the card popup closes.
        /// </summary>
        private void UpdateCharacterMight()
        {
            if (CharacterDisplayController != null)
            {
                CharacterDisplayController.UpdateCharacterMight(CharacterManager.Instance.SelectedCharacter);
            }

            //Play the might pulse once the card popup closes.
            GameEventsManager.Instance.RegisterListener("CARD_POPUP_DISABLED", PlayMightPulse);
        }

        /// <summary>
        /// Unregisters itself after running, so each might update plays one pulse.
        /// </summary>
        private void PlayMightPulse()
        {
            if (CharacterDisplayController != null)
            {
                CharacterDisplayController.PlayMightPulse();
            }
            GameEventsManager.Instance.UnregisterListener("CARD_POPUP_DISABLED", PlayMightPulse);
        }

        /// <summary>
        /// Popups closing re-enables input on every listed card.
        /// </summary>
        void CardPopupDisabled()
        {
            for (int i = 0; i < _visibleAbilities.Count; i++)
            {
                _visibleAbilities[i].AllowInput(true);
            }
        }

        /// <summary>
        /// An open card popup disables input on every listed card beneath it.
        /// </summary>
        void CardPopupEnabled()
        {
            for (int i = 0; i < _visibleAbilities.Count; i++)
            {
                _visibleAbilities[i].AllowInput(false);
            }
        }

        /// <summary>
        /// The order is select, rebuild, then notify, so the callback sees the refreshed view.
        /// </summary>
        public void OnHeroSelected(Character character)
        {
            CharacterManager.Instance.SelectCharacterById(character.ID);
            Refresh();

            if (_onSelected != null)
            {
                _onSelected(character);
            }
        }

        void OnDestroy()
        {
            GameEventsManager.Instance.UnregisterListener("CARD_POPUP_ENABLED", CardPopupEnabled);
            GameEventsManager.Instance.UnregisterListener("CARD_POPUP_DISABLED", CardPopupDisabled);

            GameEventsManager.Instance.UnregisterListener("ABILITY_CARD_UPDATED", UpdateCharacterMight);
        }
    }
}
