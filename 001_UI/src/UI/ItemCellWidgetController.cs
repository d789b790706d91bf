/*
 * A scroll-list cell that shows an icon and an amount label for a consumable, an enemy entry, or a
 * plain icon-path and text pair, and opens a detail popup when ShowTooltip is called. Each Init
 * overload fills shared state (Type, Item, _character, _name and the quantity and extras flags).
 * ShowTooltip reads that state later to choose the enemy popup for the Character type or the item
 * popup for every other type. So an Init call, plus SetName when no consumable is given, has to
 * come before the tooltip.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using static BELNEZA.AssetManager;
using TMPro;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Model;

namespace UI
{
			public class ItemCellWidgetController : ScrollViewCell
			{
				public Image Icon;
				public TextMeshProUGUI Progress;
				public Types Type;
				public IConsumable Item;
				public GameObject InventoryGroup;
				public GameObject Checkmark;
								
				private string _name;
				private Character _character;
                private bool _hideExtras;
                private bool _showQuantity = true;
				
				/// <summary>
				/// Stores no consumable, so a later tooltip falls back to looking the item up by
				/// _name. The label is green when complete is true and red otherwise.
				/// </summary>
				public void Init(Sprite icon, string name, string progress, bool complete, Types type)
				{
					Icon.sprite = icon;
					
					_name = name;

					Progress.text = progress;

					Type = type;

					if(complete)
					{
						Progress.color = Color.green;
					}
					else
					{
						Progress.color = Color.red;
					}
				}	

				/// <summary>
				/// A QuantityOverride of -1 or lower means the item's own quantity is used. For
				/// example, an override of 5 shows "x5", while -1 with an item quantity of 12 shows
				/// "x12". With a null item, the icon, label and Type keep their old values, but
				/// Item becomes null and the flags and InventoryGroup visibility still update.
				/// </summary>
				public void Init(IConsumable item, int QuantityOverride = -1, bool showQuantity = true, bool hideExtras = false)
				{
                    _showQuantity = showQuantity;
                    _hideExtras = hideExtras;

					Item = item;
					
					if(Item != null)
					{
						Icon.sprite = UIManager.LoadSprite(Item.GetIcon(), false, AssetStorage.TEMPORARY);
						
						if(Progress != null)
						{
							// Zero counts as a real override and shows "x0".
							if(QuantityOverride > -1)
							{
								Progress.text = "x" + QuantityOverride;
							}
							else
							{
								Progress.text = "x" + Item.GetQuantity();
							}
						}
						
						Type = Item.ConsumableType();
					}
					
					if(InventoryGroup != null)
					{
						InventoryGroup.SetActive(showQuantity);
					}
				}

                public void Init(EnemyConfig enemy)
                {
                    _character = enemy.Character;

                    Progress.text = "x" + enemy.Count;

                    Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/Ribbon/icon_" + _character.GetCharacterData().ModelID.Replace("chr_", string.Empty), false, AssetStorage.TEMPORARY);
				    // Falls back through up to two more ribbon icon paths. If the ID's last
				    // character is a digit, that digit is dropped, so an ID of "abc2" looks for
				    // "icon_abc". Otherwise the full ID is used.
				    if (Icon.sprite == null)
                    {
						int n = 0;
		
						if (Int32.TryParse(_character.ID.Substring(_character.ID.Length - 1, 1), out n))
						{ // Icons are named w/o subclass ids
							Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/Ribbon/icon_" + _character.ID.Substring(0, _character.ID.Length - 1), false, AssetStorage.TEMPORARY);
							Debug.LogError(">>> icon id: " + _character.ID.Substring(0, _character.ID.Length - 1));
						}
						else
						{
							Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/Ribbon/icon_" + _character.ID, false, AssetStorage.TEMPORARY);
						}
                    }
					// Last attempt with the full character ID. This also covers a digit-stripped
					// name that did not resolve.
					if (Icon.sprite == null)
					{
						Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/Ribbon/icon_" + _character.ID, false, AssetStorage.TEMPORARY);
					}

                    // Marks the cell as Character so that ShowTooltip opens the enemy popup with
                    // _character.
                    Type = Types.Character;
                }

				public void Init(string path, string text, Types type)
				{
					// The sprite arrives asynchronously, while the text and type are set at once.
					// Until the load finishes, or if it returns null, the previous sprite stays
					// shown.
					UIManager.LoadSpriteAsync(path, (sprite) =>
						{
							if (sprite == null)
							{
								Debug.LogError("Icon at path is null: " + path);
							}
							else
							{
								Icon.sprite = sprite;
							}
						});
					
						Progress.text = text;
				
						Type = type;
				}
				
				public void SetAmountText(string text)
				{
					Progress.text = text;
				}
				
                /// <summary>
                /// _name is only read by the tooltip's gamedata lookup when Item is null.
                /// </summary>
                public void SetName(string name)
                {
                    _name = name;
                }
				public void ShowTooltip()
				{
					GameObject tt = null;

                    string prefab = null;
                    if (Item != null)
                    {
                        Item.GetID();
                    }

                    // The path depends only on Type here, because prefab stays null.
                    string cardPrefab = CardPrefabsHelper.GetCardPrefabPathForConsumable(Type, prefab);

                    // Show our tooltip
                    if (Type == Types.Character)
                    {
                        tt = WindowsManager.Instance.OpenWindow("UI/0.0_Global/0.4.1_EnemyView", UILayer.POPUP);
                        if (tt != null)
                        {
                            CharacterInfoPopupController ictc = tt.GetComponent<CharacterInfoPopupController>();
                            if (ictc != null)
                            {
                                ictc.Init(_character);
                            }
                        }
                    }
                    else
                    {
                        tt = WindowsManager.Instance.OpenWindow("UI/0.0_Global/0.4.2_ItemView", UILayer.POPUP);
                        if (tt != null)
                        {
                            ItemViewController iic = tt.GetComponent<ItemViewController>();
                            if (iic != null)
                            {
                                // Cells initialised from a consumable pass it straight to the
                                // popup. Otherwise the item data is found by primary key _name, so
                                // that name must match an item entry.
                                if(Item != null)
                                {
                                    iic.Init(Item, _hideExtras, _showQuantity);
                                }
                                else
                                {
                                    ItemData data = GamedataManager.Instance.Gamedata.Items.FindByPK(_name);
                                    iic.Init(data, _hideExtras, _showQuantity);
                                }
                            }
                        }
                    }
				}

			}
}
