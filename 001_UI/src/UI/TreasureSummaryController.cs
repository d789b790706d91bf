/*
 * Shows a scrollable summary of reward drops. Init stores the drop list and a continue callback,
 * then marks the scroll view dirty. The controller then acts as the scroll view's delegate, giving
 * the cell count, a prefab path per drop, and filling each cell by its consumable type. Filled
 * cells are recorded so that dragging the list can switch their input off and back on. The
 * continue callback runs at most once, either on the continue button or when the window is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI
{
    public class TreasureSummaryController : WindowController, IScrollViewDelegate
    {
        [SerializeField] private TextMeshProUGUI _Title;
        [SerializeField] private ScrollView _ScrollView;

        private Action _onContinue;
        private List<TreasureConfig> _treasures;
        /// <summary>
        /// Used as a set of filled ability and companion cards; the int value is always 0. Entries
        /// are added as cells are filled and never removed.
        /// </summary>
        private Dictionary<AbilityCardView, int> _abilityCells = new Dictionary<AbilityCardView, int>();
        private Dictionary<TreasureSummaryWidgetController, int> _itemCells = new Dictionary<TreasureSummaryWidgetController, int>();
        private List<UI.CharacterCard> _characterCards = new List<UI.CharacterCard>();

        /// <summary>
        /// One summary entry: a drop plus the count shown on its cell.
        /// </summary>
        public class TreasureConfig
        {
            private IConsumable _treasure;

            public TreasureConfig() {}

            public TreasureConfig(IConsumable consumable)
            {
                Treasure = consumable;
                // Count is read after the setter has run, so it comes from the replacement drop
                // when one was swapped in.
                Count = Treasure.GetQuantity();
            }

            public IConsumable Treasure
            {
                get { return _treasure; }
                set
                {
                    // A drop whose ID matches the gamedata constant is swapped for a fixed
                    // ProductDrop keyed "jack" with quantity 1. Any other drop, including one with
                    // an empty ID, is stored unchanged.
                    if(!String.IsNullOrEmpty(value.GetID()) && value.GetID().Equals(GamedataManager.Instance.Gamedata.Constants.GetStringConstant("jack_recipe_item_ref")))
                    {
                        _treasure = new ProductDrop()
                        {
                            Key = "jack",
                            Quantity = 1,
                            Type = 1
                        };
                    }
                    else
                    {
                        _treasure = value;
                    }
                }
            }
            public int Count;
        }

        protected override void Awake()
        {
            base.Awake();

            // Set in Awake so the scroll view can query this controller before Init supplies data.
            _ScrollView.Delegate = this;
        }

        /// <summary>
        /// Must be called before the scroll view asks for cells, because CellCount and SetCell read
        /// _treasures.
        /// </summary>
        public void Init(List<TreasureConfig> droplist, Action onContinue)
        {
            _onContinue = onContinue;
            _treasures = droplist;

            _ScrollView.SetDirty();
        }

        public void OnClickContinue()
        {
            // The window is closed before the callback runs, and the callback is cleared so that
            // OnDestroy does not run it a second time.
            Close();

            if(_onContinue != null)
            {
                _onContinue();
                _onContinue = null;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // If the window is destroyed without the continue button being pressed, the pending
            // callback still runs once.
            if(_onContinue != null)
            {
                _onContinue();
                _onContinue = null;
            }
        }

        void OnEnable()
        {
            // The drag handler is attached on enable and removed on disable, so a disabled window
            // never reacts to drags.
            _ScrollView.IsDragging += OnScrollViewDrag;
        }

        void OnDisable()
        {
            _ScrollView.IsDragging -= OnScrollViewDrag;
        }

        /// <summary>
        /// While dragging, every recorded ability card, item widget and character card stops taking
        /// input. All of them are re-enabled when the drag ends.
        /// </summary>
        void OnScrollViewDrag(bool isDragging)
        {
            if(isDragging)
            {
                foreach(var k in _abilityCells.Keys)
                {
                    k.AllowInput(false);
                }

                foreach(var k in _itemCells.Keys)
                {
                    k.SetInteractable(false);
                }

                foreach(var card in _characterCards)
                {
                    card.SetInteractable(false);
                }
            }
            else
            {
                foreach(var k in _abilityCells.Keys)
                {
                    k.AllowInput(true);
                }

                foreach(var k in _itemCells.Keys)
                {
                    k.SetInteractable(true);
                }

                foreach(var card in _characterCards)
                {
                    card.SetInteractable(true);
                }
            }
        }

        public int CellCount()
        {
            return _treasures.Count;
        }

        public string GetCellPath(int index)
        {
            // The prefab is chosen from the drop's type and ID, so SetCell expects the cell at
            // this index to carry the component that matches that type.
            return CardPrefabsHelper.GetCardPrefabPathForConsumable(_treasures[index].Treasure.ConsumableType(), _treasures[index].Treasure.GetID());
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            // Ability and Companion drops fill an AbilityCardButton, Character drops fill a
            // CharacterCard, and every other type fills a TreasureSummaryWidgetController.
            switch(_treasures[index].Treasure.ConsumableType())        
            {
            case Types.Ability:
                {
                    var card = cell.GetComponent<AbilityCardButton>();

                    if(card != null)
                    {
                        if (!_abilityCells.ContainsKey(card))
                        {
                            _abilityCells.Add(card, 0);
                        }

                        BELNEZA.Client.Model.Ability data = CharacterManager.Instance.GetAbilityFromCharacterById(_treasures[index].Treasure.GetID());
                        // If the player has no such ability, a level 1 ability is built from the
                        // drop's ID so that the card can still be shown.
                        if (data == null)
                        {
                            var ability = _treasures[index].Treasure;
                            data = new BELNEZA.Client.Model.Ability();
                            data.Id = ability.GetID();
                            data.Level = (SafeInt)1;
                            data.GetAbilityData();
                        }

                        card.Init(data, AbilityBase.CardMode.BATTLE);
                        card.ShowInventoryCount(_treasures[index].Count);
                    }
                }
                break;
            case Types.Companion:
                {
                    var card = cell.GetComponent<AbilityCardButton>();

                    if(card != null)
                    {
                        if (!_abilityCells.ContainsKey(card))
                        {
                            _abilityCells.Add(card, 0);
                        }

                        BELNEZA.Client.Model.Companion data = CharacterManager.Instance.GetPlayerCompanionById(_treasures[index].Treasure.GetID());
                        // Same fallback as for abilities: an unowned companion is shown as a new
                        // level 1 companion.
                        if (data == null)
                        {
                            var companion = _treasures[index].Treasure;
                            data = new BELNEZA.Client.Model.Companion();
                            data.ID = companion.GetID();
                            data.Level = (SafeInt)1;
                            data.GetCompanionData();
                        }

                        card.Init(data, AbilityBase.CardMode.BATTLE);
                        card.ShowInventoryCount(_treasures[index].Count);
                    }
                }
                break;
            case Types.Character:
                {
                    UI.CharacterCard card = cell.GetComponent<UI.CharacterCard>();
                    // The character is built at the player's current level rather than taken from
                    // the player's roster.
                    BELNEZA.Client.Model.Character data = BELNEZA.Client.Model.Character.CreateById(_treasures[index].Treasure.GetID(), (Int32)ClientManager.Instance.UserStat.Level);

                    if (!_characterCards.Contains(card))
                    {
                        _characterCards.Add(card);
                    }

                    if (card != null)
                    {
                        card.Init(data);
                        card.SetInteractable(true);
                        card.SetShimmer();
                    }
                }
                break;
            default:
                {
                    var widget = cell.GetComponent<TreasureSummaryWidgetController>();

                    if(widget != null)
                    {
                        if (!_itemCells.ContainsKey(widget))
                        {
                            _itemCells.Add(widget, 0);
                        }

                        // The widget gets the whole TreasureConfig, so it reads both the drop and
                        // its count from it.
                        widget.Init(_treasures[index]);
                        widget.ShowQuantity(true);
                        widget.SetInteractable(true);
                        widget.PopupHideExtras = true;
                    }
                }
                break;
            }
        }
    }
}
