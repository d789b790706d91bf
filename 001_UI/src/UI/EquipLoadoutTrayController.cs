/*
 * Base class for one loadout tray. It owns the slot objects under CardTrayContainer and a map from
 * each slot object to its SlotConfig, and it handles drops, hover highlights and input locking on
 * those slots. The map's enumeration order is not the visual order: a slot's position comes from
 * its sibling index under CardTrayContainer, which drops rearrange. Subclasses supply the card
 * list, build the tray, decide equippability and push changes to the character through
 * UpdateCharacter. LoadoutController must be assigned before any card is added, because each new
 * button is initialized with it.
 */
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.FTE;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    public abstract class EquipLoadoutTrayController : MonoBehaviour
    {
        public Transform CardTrayContainer;

        /// <summary>
        /// Keys are the slot objects in the tray. Empty frames created on removal have a config
        /// that is unlocked but has no Ability or Controller.
        /// </summary>
        protected Dictionary<GameObject, EquipLoadoutController.SlotConfig> _traySlots = new Dictionary<GameObject, EquipLoadoutController.SlotConfig>();
        internal EquipLoadoutController LoadoutController;
        /// <summary>
        /// The controller currently highlighted by PreviewEquip, or null.
        /// </summary>
        private AbilityButtonLoadoutController _currentHighligted;

        /// <summary>
        /// Destroys every slot object, then empties the map so no stale keys remain.
        /// </summary>
        protected virtual void ClearTray()
        {
            foreach (var slot in _traySlots.Keys)
            {
                Destroy(slot);
            }

            _traySlots.Clear();
        }
        
        /// <summary>
        /// Skips slots without a Controller, such as the empty frames created on removal.
        /// </summary>
        public void UpdateCards()
        {
            foreach (var slot in _traySlots.Values)
            {
                if (slot.Controller == null) continue;
                slot.Controller.Refresh();
            }
        }
        
        public abstract bool IsAbilityEquippable(ICard card);
        public abstract bool IsAbilityEquipped(ICard card);
        
        /// <summary>
        /// Handles three cases. A tray card dropped on another eligible slot swaps places with it.
        /// A tray card dropped away from its own slot is replaced by an empty frame. A book card
        /// dropped on an eligible slot replaces that slot. Innate and locked slots are never
        /// targets, and a drop that fits no case changes nothing.
        /// </summary>
        public void OnCardReleased(GameObject card, Vector3 position, ICard ability)
        {
            // equipping/re-arranging card within the tray
            if (_traySlots.ContainsKey(card))
            {
                // is in tray
                foreach (var trayCard in _traySlots.Keys)
                {
                    // Only other slots that are non-innate and unlocked can be swap targets.
                    if (trayCard == card || _traySlots[trayCard].IsInnate || !_traySlots[trayCard].IsUnlocked) continue;

                    if (IsPositionNearSlot(trayCard, position))
                    {
                        // swap positions
                        int mainIndex = card.transform.GetSiblingIndex();
                        int subIndex = trayCard.transform.GetSiblingIndex();
                        
                        // Swapping sibling indices swaps the two slots on screen; the map is
                        // untouched because its membership does not change.
                        card.transform.SetSiblingIndex(subIndex);
                        trayCard.transform.SetSiblingIndex(mainIndex);

                        var frame = UIManager.LoadPrefab("UI/7.0_Abilities/EmptySlot");
                        frame.transform.SetParent(CardTrayContainer, false);
                        Destroy(frame);
                        UpdateCharacter(true);
                        return;
                    }
                }
                
                // A tray card dropped back onto its own slot stays in place; dropped anywhere
                // else, it is removed.
                if (!IsPositionNearSlot(card, position))
                {
                    // remove
                    int index = card.transform.GetSiblingIndex();
                    var frame = UIManager.LoadPrefab("UI/7.0_Abilities/EmptySlot");
                    frame.transform.SetParent(CardTrayContainer, false);
                    frame.transform.SetSiblingIndex(index);

                    // The frame keeps the removed card's position but has no Controller, so
                    // UpdateCards, ToggleSlotInput and PreviewEquip skip it. It still accepts
                    // drops because it is unlocked.
                    var frameConfig = new EquipLoadoutController.SlotConfig();
                    frameConfig.IsUnlocked = true;
                    _traySlots.Add(frame, frameConfig);
                    Destroy(card);
                    // These map changes happen after the foreach above has finished, so no
                    // enumeration is disturbed.
                    _traySlots.Remove(card);
                    UpdateCharacter(true);
                }
                return;
            }
            
            // equipping card from book
            foreach (var slotConfig in _traySlots.Values)
            {
                // Abilities are compared by reference; a card already equipped in any slot is
                // rejected with the error sound.
                if (slotConfig.Ability != null && ability == slotConfig.Ability)
                {
                    // trying to drag in duplicate of something already in equip, stop
                    AudioManager.Instance.PlayFromAudioBank("spellbook_card_error");
                    return;
                }
            }

            foreach (var trayCard in _traySlots.Keys)
            {
                // Innate and locked slots cannot be replaced from the book.
                if (_traySlots[trayCard].IsInnate || !_traySlots[trayCard].IsUnlocked) continue;

                if (IsPositionNearSlot(trayCard, position))
                {
                    // switch spots
                    int index = trayCard.transform.GetSiblingIndex();

                    // AddCardToTray appends the new button at the end; moving it to the target's
                    // index puts it where the replaced slot was.
                    var newCard = AddCardToTray(ability, false);
                    newCard.transform.SetSiblingIndex(index);

                    // remove slot
                    Destroy(trayCard);
                    // The map is modified inside this foreach. The return below ends the loop
                    // before the enumerator advances, which would otherwise throw.
                    _traySlots.Remove(trayCard);
                    
                    UpdateCharacter(true);
                    // Broadcast only for equips from the book, not for swaps or removals.
                    GameEventsManager.Instance.BroadcastMessage("FTE_ABILITY_EQUIPPED");
                    
                    PlayDropParticle(newCard);
                    return;
                }
            }
        }

        public abstract void UpdateCharacter(bool upgrade = true);

        /// <summary>
        /// Creates a tray button for ability, appended after the existing slots, and records it as
        /// unlocked. isInnate marks it as fixed, so drops and highlights skip it.
        /// </summary>
        protected GameObject AddCardToTray(ICard ability, bool isInnate)
        {
            var card = UIManager.LoadPrefab("UI/7.0_Abilities/AbilityTrayButton");
            card.transform.SetParent(CardTrayContainer, false);

            var button = card.GetComponent<AbilityButtonLoadoutController>();
            button.Init(ability, LoadoutController);

            var cardConfig = new EquipLoadoutController.SlotConfig();
            cardConfig.Ability = ability;
            cardConfig.IsInnate = isInnate;
            cardConfig.IsUnlocked = true;
            cardConfig.Controller = button;
            _traySlots.Add(card, cardConfig);
            return card;
        }

        /// <summary>
        /// Hit test around the slot's transform position: half the rect size on each axis, scaled
        /// by the camera unit, is the allowed distance. Example: a 200 by 300 rect with a camera
        /// unit of 0.01 accepts points within 1 horizontally and 1.5 vertically.
        /// </summary>
        private bool IsPositionNearSlot(GameObject slot, Vector3 position)
        {
            RectTransform trayTransform = slot.GetComponent<RectTransform>();
            Rect cardRect = trayTransform.rect;
            
            var diffX = Mathf.Abs(slot.transform.position.x - position.x);
            var diffY = Mathf.Abs(slot.transform.position.y - position.y);

            if (diffX <= (cardRect.width / 2) * WindowsManager.Instance.GetCamUnit() && diffY <= (cardRect.height / 2) * WindowsManager.Instance.GetCamUnit())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Vector3.zero marks the end of a drag and clears any highlight. Otherwise the highlight
        /// moves to the eligible slot under pos if that slot has a controller, and Highlight is
        /// called only when the target changes.
        /// </summary>
        public void PreviewEquip(Vector3 pos)
        {
            if (pos == Vector3.zero && _currentHighligted != null)
            {
                // if drag is over, remove current highligh
                _currentHighligted.Highlight(false);
                _currentHighligted = null;
                return;
            }

            GameObject slot = FindClosestSlot(pos);
            if (slot != null && _traySlots[slot].Controller != null)
            {
                var controller = _traySlots[slot].Controller;
                if (_currentHighligted != controller)
                {
                    if (_currentHighligted != null)
                    {
                        // remove current highlight if new slot
                        _currentHighligted.Highlight(false);
                    }
                    
                    // highlight new slot
                    controller.Highlight(true);
                    _currentHighligted = controller;
                }
            }
            else
            {
                if (_currentHighligted != null)
                {
                    // remove current highligh
                    _currentHighligted.Highlight(false);
                    _currentHighligted = null;
                }
            }
        }

        /// <summary>
        /// Returns the first eligible slot in map order whose bounds contain the position, not
        /// necessarily the nearest one, or null if none does.
        /// </summary>
        private GameObject FindClosestSlot(Vector3 position)
        {
            foreach (var slot in _traySlots.Keys)
            {
                if (_traySlots[slot].IsInnate || !_traySlots[slot].IsUnlocked) continue;

                if (IsPositionNearSlot(slot, position))
                {
                    return slot;
                }
            }

            return null;
        }

        /// <summary>
        /// Skips empty frames and the controller that started the hold, so the held card keeps its
        /// input.
        /// </summary>
        public void ToggleSlotInput(bool held, AbilityBase originController)
        {
            foreach (var slot in _traySlots.Values)
            {
                if (slot.Controller == null || slot.Controller == originController) continue;
                slot.Controller.AllowInput(!held);
            }
        }

        /// <summary>
        /// Replaces the card in the first slot whose ability has the given Id and reinitializes
        /// that slot's button. The upgrade flag is kept only if such a slot was found; for example,
        /// upgrade true with no matching Id calls UpdateCharacter(false).
        /// </summary>
        public void OnCardUpdated(string id, ICard ability, bool upgrade = true)
        {
            bool isDifferentCard = false;
            foreach (var slot in _traySlots.Values)
            {
                if (slot.Ability != null && slot.Ability.Id() == id)
                {
                    slot.Ability = ability;
                    slot.Controller.Init(ability, LoadoutController);
                    isDifferentCard = true;
                    break;
                }
            }

            if (upgrade && !isDifferentCard)
            {
                upgrade = false;
            }
            
            UpdateCharacter(upgrade);
        }

        /// <summary>
        /// The equip FX plays only when the slot carries an AbilityButtonLoadoutController.
        /// </summary>
        private void PlayDropParticle(GameObject slot)
        {
            AbilityButtonLoadoutController slotController = slot.GetComponent<AbilityButtonLoadoutController>();
            if (slotController != null)
            {
                slotController.PlayEquipFX();
            }
        }

        /// <summary>
        /// EquipLoadoutController passes this list to the book on mode and character changes, and
        /// calls GenerateTrayCards right after.
        /// </summary>
        public abstract System.Collections.Generic.List<ICard> GetICardListForCharacter();
        public abstract void GenerateTrayCards();
    }
}
