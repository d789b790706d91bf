/*
 * A popup that lists a gacha's possible drops in a scroll view. Init sets the title and
 * description from catalog data and builds one treasure config per distinct drop id. The scroll
 * view then pulls cells through CellCount, GetCellPath and SetCell. Every filled cell is
 * remembered, so input on all of them can be switched off while the list is dragged and back on
 * when dragging stops.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static BELNEZA.AssetManager;
using static BELNEZA.Client.Consumables;

namespace UI
{
    public class GachaInfoController : WindowController, IScrollViewDelegate
    {

        public TextMeshProUGUI Title;
        public TextMeshProUGUI Description;
        public ScrollView ScrollView;

        List<TreasureSummaryController.TreasureConfig> _catalog = new List<TreasureSummaryController.TreasureConfig>();
        /// <summary>
        /// Both dictionaries act as sets of every cell filled so far; the stored value is always 0.
        /// </summary>
        Dictionary<AbilityCardView, int> _abilityCells = new Dictionary<AbilityCardView, int>();
        Dictionary<TreasureSummaryWidgetController, int> _itemCells = new Dictionary<TreasureSummaryWidgetController, int>();

        public void Init(CatalogData data,List<ProductDrop> items)
        {
            ScrollView.Delegate = this;
            Title.text = data.GetLocalizedName();
            Description.text = data.GetLocalizedDesc();
            Dictionary<string, ProductDrop> dict = new Dictionary<string, ProductDrop>();
            // Deduplicates by id, keeping the first drop for each, e.g. ids A, B, A keep the first
            // A and B.
            for(int i = 0; i < items.Count; i++)
            {
                if(!dict.ContainsKey(items[i].GetID()))
                {
                    dict.Add(items[i].GetID(), items[i]);
                }
            }

            foreach(var pDrop in dict.Values)
            {
                TreasureSummaryController.TreasureConfig config = new TreasureSummaryController.TreasureConfig(pDrop);
                _catalog.Add(config);
            }
        }

        void OnEnable()
        {
            // Subscribing on enable and unsubscribing on disable keeps exactly one drag handler
            // while the popup is active.
            ScrollView.IsDragging += OnScrollViewDrag;
        }

        void OnDisable()
        {
            ScrollView.IsDragging -= OnScrollViewDrag;
        }

        void OnScrollViewDrag(bool isDragging)
        {
            // Applies to every remembered cell, including ones not currently visible.
            if (isDragging)
            {
                foreach (var view in _abilityCells.Keys)
                {
                    view.AllowInput(false);
                }

                foreach (var item in _itemCells.Keys)
                {
                    item.SetInteractable(false);
                }
            }
            else
            {
                foreach (var view in _abilityCells.Keys)
                {
                    view.AllowInput(true);
                }

                foreach (var item in _itemCells.Keys)
                {
                    item.SetInteractable(true);
                }
            }
        }

        public int CellCount()
        {
            return _catalog.Count;
        }

        public string GetCellPath(int index)
        {
            // The prefab is chosen per drop's consumable type and id, so SetCell receives either a
            // treasure widget or an ability card view.
            return CardPrefabsHelper.GetCardPrefabPathForConsumable(_catalog[index].Treasure.ConsumableType(),_catalog[index].Treasure.GetID());
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            TreasureSummaryWidgetController treasureCard = cell.GetComponent<TreasureSummaryWidgetController>();
            if (treasureCard != null)
            {
                if (!_itemCells.ContainsKey(treasureCard))
                {
                    _itemCells.Add(treasureCard, 0);
                }
                
                treasureCard.Init(_catalog[index]);
                treasureCard.SetInteractable(true);
            }
            else
            {
                // Any cell without a treasure widget is treated as an ability card view.
                AbilityCardView card = cell.GetComponent<AbilityCardView>();
                
                if (!_abilityCells.ContainsKey(card))
                {
                    _abilityCells.Add(card, 0);
                }
                Ability ability = CharacterManager.Instance.GetAbilityFromCharacterById(_catalog[index].Treasure.GetID());
                // Abilities the player does not own become a level 1 placeholder; GetAbilityData
                // is called on it before it goes to the card.
                if (ability == null)
                {
                    var temp = _catalog[index].Treasure;
                    ability = new Ability();
                    ability.Id = temp.GetID();
                    ability.Level = 1;
                    ability.GetAbilityData();
                }

                card.Init(ability, AbilityBase.CardMode.PREVIEW);
            }
        }
    }

}
