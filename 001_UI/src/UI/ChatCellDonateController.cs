/*
 * Chat row for a card donation request: a count/max progress bar, the requested card, how many of
 * it the user holds, and a donate button. Refresh builds this from the message and runs on Init
 * and whenever ON_CARD_DONATED is broadcast while the cell is enabled, which OnClickDonate itself
 * broadcasts after a successful donation. OnClickDonate sends the donation, copies the server's
 * updated message into this cell, then shows either a level-up popup or reward callouts.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
	public class ChatCellDonateController : ChatCellBaseController
	{
		public TMPro.TextMeshProUGUI InventoryCount;

		public ButtonBaseController DonateButton;

		public ProgressBarWidgetController DonateProgressBar;

		public CardCellWidget CardWidgetController;

		public override void Init(ChatMessage message)
		{
			base.Init(message);
			Refresh();
		}

		public void OnClickDonate()
		{
			// Users cannot donate to their own request.
			if (_message.From.Equals(ClientManager.Instance.User.Nickname))
			{
				return;
			}
			WindowsManager.ShowThrobber();
			// The level before the request lets the response handler tell if the donation's XP
			// caused a level-up.
			int oldPlayerLevel = (int)ClientManager.Instance.UserStat.Level;
			CharacterManager.Instance.StoreCurrentCharacters();
			ClientManager.Instance.GuildService.SendDonation(_message.Timestamp, delegate(ResponseError err, ChatMessage msg)
			{
				WindowsManager.HideThrobber();
				if (err == null)
				{
					// Updated in place before the broadcast, so the Refresh it triggers already
					// sees the new counter.
					_message.CopyMessage(msg);
					GameEventsManager.Instance.BroadcastMessage("ON_CARD_DONATED");
					if ((int)ClientManager.Instance.UserStat.Level > oldPlayerLevel)
					{
						GameObject gameObject = WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.3_TeamLevelUp");
						LevelUpPopupController component = gameObject.GetComponent<LevelUpPopupController>();
						component.Init((int)ClientManager.Instance.UserStat.Level);
					}
					else
					{
						// Rewards are looked up by the card's rarity; the XP callout is passed as
						// the callback of the currency callout.
						int rarity = _message.Payload.GetDonationItemCard().Rarity();
						int xpForDonation = GamedataManager.Instance.Gamedata.DonationRewards.GetXpRewardForRarity(rarity);
						int currencyRewardForRarity = GamedataManager.Instance.Gamedata.DonationRewards.GetCurrencyRewardForRarity(rarity);
						TextCalloutWidgetController.ShowTextCallout(string.Format(LocalizationManager.Instance.Localize("ID_SOFT_ESSENCE_CALLOUT"), currencyRewardForRarity.ToString()), delegate
						{
							TextCalloutWidgetController.ShowTextCallout(string.Format(LocalizationManager.Instance.Localize("ID_PLAYER_XP_CALLOUT"), xpForDonation.ToString()));
						});
					}
				}
			});
		}

		private void Refresh()
		{
			// Button enabled flag; Refresh only ever sets the button to disabled, never back to
			// enabled.
			bool flag = true;
			ChatMessagePayload payload = _message.Payload;
			int statusCounter = _message.StatusCounter;
			int donationMax = payload.DonationMax;
			// Fill is count over max as floats, e.g. 3 of 5 gives 0.6 with the label "3/5".
			DonateProgressBar.Set((float)statusCounter / (float)donationMax, statusCounter + "/" + donationMax);
			if (statusCounter >= donationMax)
			{
				flag = false;
			}
			ICard donationItemCard = payload.GetDonationItemCard();
			if (donationItemCard != null)
			{
				CardWidgetController.Init(donationItemCard, true);
				// How many of this card the user holds; with none the user cannot donate.
				int num = donationItemCard.Accumulated();
				if (num <= 0)
				{
					flag = false;
				}
				InventoryCount.text = num.ToString();
			}
			else
			{
				// Without a card in the inventory, a level-1 companion or ability is built from
				// gamedata by ItemId just for display, and the count shows 0.
				CompanionData companionData = GamedataManager.Instance.Gamedata.Companions.FindByPK(payload.ItemId);
				if (companionData != null)
				{
					Companion card = Companion.ValueOf(companionData, 1);
					CardWidgetController.Init(card, true);
				}
				else
				{
					AbilityData abilityData = GamedataManager.Instance.Gamedata.Abilities.FindByPK(payload.ItemId);
					if (abilityData != null)
					{
						Ability card2 = Ability.ValueOf(abilityData, 1);
						CardWidgetController.Init(card2, true);
					}
				}
				InventoryCount.text = "0";
				flag = false;
			}
			CardWidgetController.ToggleLabel(false);
			if (_message.From.Equals(ClientManager.Instance.User.Nickname))
			{
				flag = false;
			}
			if (!flag)
			{
				DonateButton.SetState(ButtonState.DISABLED);
			}
		}

		private void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("ON_CARD_DONATED", Refresh);
		}

		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("ON_CARD_DONATED", Refresh);
		}
	}
}
