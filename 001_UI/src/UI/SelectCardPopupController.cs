/*
 * Lets the player pick a card to request as a guild donation. Start builds one hero button per
 * character and then shows companions. Choosing a hero or the companions tab refills the shared
 * _cardList and marks the scroll view dirty. The scroll view then reads the cards back through
 * CellCount and SetCell. Only cards at or below the donation-request highest rarity from gamedata
 * constants are listed, in gamedata order. Tapping a cell sends AskDonation for that card's id,
 * broadcasts on success and closes the popup either way.
 */
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client.Model;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using System;
using BELNEZA;
using BELNEZA.Client.Gamedata;
using TMPro;

namespace UI
{
    public class SelectCardPopupController : WindowController, IScrollViewDelegate
    {
        public ButtonBaseController CompanionButton;
        public Transform HeroButtonContainer;
        public ScrollView CardScrollView;

        public ButtonBaseController LeftButton;
        public ButtonBaseController RightButton;
        List<SelectCardHeroButtonController> _heroButtons = new List<SelectCardHeroButtonController>();
        /// <summary>
        /// Cards currently shown. OnClickCompanions and SelectHero rebuild this list, and CellCount
        /// and SetCell index into it directly, so it must change only before SetDirty.
        /// </summary>
        List<ICard> _cardList = new List<ICard>();

        protected override void Start()
        {
            // Set before OnClickCompanions marks the view dirty, so the scroll view can query this
            // controller for cells.
            CardScrollView.Delegate = this;

            for (int count = 0; count < CharacterManager.Instance.Characters.Count; count++)
            {
                GameObject heroButton = UIManager.LoadPrefab("UI/20.0_Guilds/SelectCardHeroButton");
                heroButton.transform.SetParent(HeroButtonContainer.transform, false);
                var sCardHero = heroButton.GetComponent<SelectCardHeroButtonController>();
                // Each hero button gets SelectHero as its callback, so pressing it filters the
                // list to that character's cards.
                sCardHero.Init(CharacterManager.Instance.Characters[count].ID, SelectHero);
                _heroButtons.Add(sCardHero);
            }

            OnClickCompanions();
        }

        private void Update()
        {
            // Arrow states are worked out every frame from the scroll position. On page 0 of a
            // single page both arrows are disabled, because 0 >= 1 - 1.
            if (CardScrollView.CurrentPage > 0)
            {
                LeftButton.SetState(ButtonState.IDLE);
            }
            else
            {
                LeftButton.SetState(ButtonState.DISABLED);
            }

            if (CardScrollView.CurrentPage >= CardScrollView.PageCount - 1)
            {
                RightButton.SetState(ButtonState.DISABLED);
            }
            else
            {
                RightButton.SetState(ButtonState.IDLE);
            }
        }

        public void OnClickCompanions()
        {
            // Reuses SelectHero to update the hero glows. If that call does find a character and
            // fills the list, the Clear below discards it.
            SelectHero(string.Empty);
            _cardList.Clear();

            var gd = GamedataManager.Instance.Gamedata;

            var highesRarity = gd.Constants.GetDonationRequestHighestRarity();

            // Owned companions are first keyed by id so the next loop can emit them in gamedata
            // order. Dictionary.Add throws if two owned companions share an id.
            Dictionary<string, ICard> allCompanions = new Dictionary<string, ICard>();
            for (int count = 0; count < CharacterManager.Instance.Companions.Count; count++)
            {
                var companion = CharacterManager.Instance.Companions[count];
                // Null entries, and companions above the highest requestable rarity, are skipped.
                if (companion != null && companion.Rarity() <= highesRarity)
                {
                    allCompanions.Add(companion.Id(), companion);
                }
            }

            List<CompanionData> companionData = gd.Companions.Items;
            // Gamedata companions that the player does not own, or that failed the rarity filter,
            // are not listed.
            for (int i = 0; i < companionData.Count; i++)
            {
                if (allCompanions.ContainsKey(companionData[i].ID))
                {
                    _cardList.Add(allCompanions[companionData[i].ID]);
                }
            }

            CardScrollView.SetDirty();
            // Marks the companions tab as selected; SelectHero sets it back to idle.
            CompanionButton.SetState(ButtonState.SELECTED);
        }

        public void OnClickLeft()
        {
            // Update disables this arrow on the first page and the right arrow on the last page.
            CardScrollView.ScrollToPage(CardScrollView.CurrentPage - 1);
        }

        public void OnClickRight()
        {
            CardScrollView.ScrollToPage(CardScrollView.CurrentPage + 1);
        }

        void SelectHero(string id)
        {
            for (int count = 0; count < _heroButtons.Count; count++)
            {
                var sCardHero = _heroButtons[count];
                // Only the button whose HeroID equals id glows; all others are switched off.
                _heroButtons[count].ToggleGlow(sCardHero.HeroID.Equals(id));
            }

            var ch = CharacterManager.Instance.FindCharacterById(id);
            if (ch == null)
            {
                // When no character matches, only the glows change; the card list and tab state
                // stay as they were.
                return;
            }

            var gd = GamedataManager.Instance.Gamedata;

            var highesRarity = gd.Constants.GetDonationRequestHighestRarity();

            _cardList.Clear();

            Dictionary<string, ICard> heroAbilities = new Dictionary<string, ICard>();
            for (int count = 0; count < ch.Abilities.Count; count++)
            {
                var ability = ch.Abilities[count];
                ICard card = ability;

                if (card != null)
                {
                    var cardAbilityData = ability.GetAbilityData();

                    // Only abilities that are activated on use or are innate, and that are not
                    // above the highest rarity, can be requested.
                    if (cardAbilityData.ActivationType == GameplayCommon.ActivationTypes.ON_USE || cardAbilityData.ActivationType == GameplayCommon.ActivationTypes.INNATE)
                    {
                        if (card.Rarity() <= highesRarity)
                        {
                            // Dictionary.Add throws if the character holds two abilities with the
                            // same id.
                            heroAbilities.Add(card.Id(), card);
                        }
                    }
                }
            }

            // Cards are emitted in the order gamedata lists this character's abilities, not in the
            // order the character holds them.
            List<AbilityData> abilityData = gd.Abilities.GetCharacterAbilities(ch.GetCharacterData());
            for (int i = 0; i < abilityData.Count; i++)
            {
                if (heroAbilities.ContainsKey(abilityData[i].ID))
                {
                    _cardList.Add(heroAbilities[abilityData[i].ID]);
                }
            }

            CardScrollView.SetDirty();
            // Deselects the companions tab now that a hero's cards are shown.
            CompanionButton.SetState(ButtonState.IDLE);
        }

        void SelectCard(string id)
        {
            // With a null or empty id nothing is requested and the popup stays open.
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            WindowsManager.ShowThrobber("default_throbber", true);
            ClientManager.Instance.GuildService.AskDonation(id, (err, msg) =>
            {
                if (err == null)
                {
                    GameEventsManager.Instance.BroadcastMessage("ON_CARD_REQUESTED");
                }

                WindowsManager.HideThrobber("default_throbber", true);
                // Runs on failure too. Only a successful request broadcasts ON_CARD_REQUESTED, but
                // the throbber is hidden and the popup closed in both cases.
                Close();
            });
        }

        // IScrollViewDelegate implementation
        public int CellCount()
        {
            return _cardList.Count;
        }

        public string GetCellPath(int index)
        {
            // Every cell uses the same prefab, whatever its index.
            return "UI/Hud/AbilityCardView";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            var viewCtrl = cell.GetComponent<AbilityCardView>();
            if (viewCtrl != null)
            {
                viewCtrl.Init(_cardList[index], AbilityBase.CardMode.DONATION_REQUEST);
            }

            var button = cell.GetComponent<Button>();
            if (button == null)
            {
                // Cells without a Button are given one so that they respond to taps.
                button = cell.gameObject.AddComponent<Button>();
            }
            // The id is captured on each bind, so the listener requests the card this cell
            // currently shows, even after the cell is reused for another index.
            string itemId = _cardList[index].Id();
            System.Action<string> selectCardDelegate = SelectCard;
            // Clears the previous binding so that a reused cell does not fire requests for several
            // cards.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate { selectCardDelegate(itemId); });

            var group = cell.GetComponent<CanvasGroup>();
            // The cell prefab must carry a CanvasGroup; it is made interactable again on every
            // bind.
            group.interactable = true;
        }
    }
}
