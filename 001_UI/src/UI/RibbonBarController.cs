/*
 * Shows the battle turn order as a row of ribbon widgets, with the acting actor's icon in a
 * separate ActiveRibbon image. Init builds a texture atlas of actor icons, spawns RibbonCount + 1
 * ribbons and subscribes to turn-order changes. Each new order goes through UpdateRibbons, which
 * matches ribbons to turn entries by key and animates them between slot positions recorded from
 * the container's layout. While an animation pass runs, further orders are queued and replayed one
 * at a time from UpdateComplete, and a ribbon's Index holds its slot number, with -1 meaning the
 * head.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client.Model;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class RibbonBarController : MonoBehaviour
	{
		public Image Background;
		public Image Frame;
		public Image ActiveRibbon;
		public GameObject ActiveRibbonOpponentIndicator;
		public Transform RibbonContainer;
		public int RibbonCount;
		public float FlipDelay = 0.1f;
		/// <summary>
		/// Maps each shown turn entry to the ribbon displaying it; an empty map makes the next
		/// order get laid out from scratch by InitializeFirstOrder.
		/// </summary>
		private Dictionary<TurnManager.TurnData, RibbonController> _currentOrder = new Dictionary<TurnManager.TurnData, RibbonController>();
		private List<RibbonController> _ribbons = new List<RibbonController>();
		private Dictionary<ActorController, Sprite> _actorIconDict = new Dictionary<ActorController, Sprite>();
		private DynamicAtlasManager _atlasManager;
		private List<Vector3> _fixedRibbonPositions = new List<Vector3>();
		/// <summary>
		/// True from the start of an UpdateRibbons pass until every entry has reported ready; while
		/// set, new orders go to _queuedOrders.
		/// </summary>
		private bool _reOrdering;
		private Queue<List<TurnManager.TurnData>> _queuedOrders = new Queue<List<TurnManager.TurnData>>();
		public bool ReOrdering
		{
			get
			{
				return this._reOrdering;
			}
		}
        private int instanceCount = 0;
		/// <summary>
		/// ClearState runs first so a repeated Init starts with no ribbons, icons or listener left
		/// from before.
		/// </summary>
		public void Init()
		{
            ClearState();
			this._atlasManager.Init("RibbonBarDynamicAtlas", 1024);
            instanceCount++;
			List<string> list = new List<string>();
			List<ActorController> actorPool = BattleManager.Instance.Factory.ActorPool;
			BattleManager.Instance.TurnManagerInstance.RegisterListener(new Action<List<TurnManager.TurnData>>(this.OnTurnOrderChanged));
			for (int i = 0; i < actorPool.Count; i++)
			{
				if (actorPool[i] == null)
				{
					continue;
				}
				// Icon lookup tries the model ID without its "chr_" prefix, then the character ID
				// with a trailing digit removed (or the whole ID), then a fixed fallback icon, so
				// each non-null actor adds one texture name to list.
				Sprite sprite = UIManager.LoadSprite("UI/CommonIcons/Ribbon/icon_" + actorPool[i].CharacterBase.GetCharacterData().ModelID.Replace("chr_", string.Empty), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
				if (sprite == null)
				{
					int num = 0;
					if (int.TryParse(actorPool[i].CharacterBase.ID.Substring(actorPool[i].CharacterBase.ID.Length - 1, 1), out num))
					{
						sprite = UIManager.LoadSprite("UI/CommonIcons/Ribbon/icon_" + actorPool[i].CharacterBase.ID.Substring(0, actorPool[i].CharacterBase.ID.Length - 1), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
					}
					else
					{
						sprite = UIManager.LoadSprite("UI/CommonIcons/Ribbon/icon_" + actorPool[i].CharacterBase.ID, false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
					}
				}
				if (sprite == null)
				{
					sprite = UIManager.LoadSprite("UI/CommonIcons/Ribbon/icon_spider_toxic", false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
				}
				this._atlasManager.AddTexture(sprite.texture, null);
				list.Add(sprite.texture.name);
			}
			this._atlasManager.HarvestImagesFromGameObject(base.gameObject, true);
			// This prefab instance is harvested for atlas images and later reused as the first
			// ribbon.
			GameObject gameObject = UIManager.LoadPrefab("UI/Hud/TurnRibbon", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			this._atlasManager.HarvestImagesFromGameObject(gameObject, true);
			this._atlasManager.CreateAtlas();
			// Relies on list holding one texture name per non-null actorPool entry, in the same
			// order; null actors are skipped here as above.
			int nameIndex = 0;
			for (int j = 0; j < actorPool.Count; j++)
			{
				if (actorPool[j] == null)
				{
					continue;
				}
				Sprite spriteFromTextureName = this._atlasManager.GetSpriteFromTextureName(list[nameIndex++]);
				this._actorIconDict.Add(actorPool[j], spriteFromTextureName);
			}
			this._atlasManager.ReplaceImageSpritesInGameObject(base.gameObject);
			// Creates RibbonCount + 1 ribbons; a prefab without a RibbonController ends Init here,
			// before the atlas sleeps and before the first order is shown.
			for (int k = 0; k < this.RibbonCount + 1; k++)
			{
				if (k != 0 || gameObject == null)
				{
					gameObject = UIManager.LoadPrefab("UI/Hud/TurnRibbon", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
				}
				gameObject.transform.SetParent(this.RibbonContainer, false);
				RibbonController component = gameObject.GetComponent<RibbonController>();
				if (component == null)
				{
					return;
				}
				this._atlasManager.ReplaceImageSpritesInGameObject(gameObject);
				this._ribbons.Add(component);
			}
			this._atlasManager.Sleep();
			this.UpdateRibbons(BattleManager.Instance.TurnManagerInstance.TurnOrder);
		}
		/// <summary>
		/// Places ribbons for the first order without animation: order[0] goes to the ActiveRibbon
		/// image and its ribbon is parked in the last slot, while entry j lands in slot j - 1. With
		/// four ribbons, entries 1 to 3 take slots 0 to 2 and entry 0 sits in slot 3. Expects order
		/// to hold at least as many entries as there are ribbons.
		/// </summary>
		private void InitializeFirstOrder(List<TurnManager.TurnData> order)
		{
			this.UpdateLayout();
			this.ActiveRibbon.sprite = this._actorIconDict[order[0].Target];
			for (int i = 0; i < this._ribbons.Count; i++)
			{
				TurnManager.TurnData key = order[i];
				RibbonController ribbonController = this._ribbons[i];
				this._currentOrder.Add(key, ribbonController);
				ribbonController.UpdateWidget(key.Target, this._actorIconDict[key.Target]);
			}
			for (int j = 0; j < this._ribbons.Count; j++)
			{
				RibbonController ribbonController2 = this._ribbons[j];
				if (j == 0)
				{
					ribbonController2.transform.localPosition = this.GetFixedPosition(this._ribbons.Count - 1);
					ribbonController2.Index = this._ribbons.Count - 1;
				}
				else
				{
					ribbonController2.transform.localPosition = this.GetFixedPosition(j - 1);
					ribbonController2.Index = j - 1;
				}
			}
		}
		/// <summary>
		/// Lets the LayoutGroup place the ribbons once, records their positions as the fixed slots,
		/// then disables it so the layout does not override the animated positions.
		/// </summary>
		private void UpdateLayout()
		{
			LayoutGroup component = this.RibbonContainer.GetComponent<LayoutGroup>();
			if (component != null)
			{
				component.enabled = true;
			}
			LayoutRebuilder.ForceRebuildLayoutImmediate(this.RibbonContainer.GetComponent<RectTransform>());
			this._fixedRibbonPositions.Clear();
			for (int i = 0; i < this._ribbons.Count; i++)
			{
				RibbonController ribbonController = this._ribbons[i];
				if (ribbonController == null)
				{
					continue;
				}
				this._fixedRibbonPositions.Add(ribbonController.transform.localPosition);
			}
			if (component != null)
			{
				component.enabled = false;
			}
		}
		/// <summary>
		/// Each order entry i targets slot i - 1, where -1 is the head. Entries already shown keep
		/// their ribbon and move by comparing the old Index with the target; new entries get the
		/// ribbons left unclaimed in the second pass. Every entry calls onRibbonReady once, and
		/// UpdateComplete runs when the count reaches order.Count.
		/// </summary>
		private void UpdateRibbons(List<TurnManager.TurnData> order)
		{
			if (this._reOrdering)
			{
				this._queuedOrders.Enqueue(order);
				return;
			}
			int readyCount = 0;
			Action onRibbonReady = delegate
			{
				readyCount++;
				if (readyCount >= order.Count)
				{
					this.UpdateComplete();
				}
			};
			this._reOrdering = true;
			Dictionary<TurnManager.TurnData, RibbonController> dictionary = new Dictionary<TurnManager.TurnData, RibbonController>();
			List<RibbonController> list = new List<RibbonController>();
			if (this._currentOrder.Count == 0)
			{
				this.InitializeFirstOrder(order);
				this.UpdateComplete();
				return;
			}
			foreach (TurnManager.TurnData current in this._currentOrder.Keys)
			{
				list.Add(this._currentOrder[current]);
			}
			for (int i = 0; i < order.Count; i++)
			{
				TurnManager.TurnData turnData = order[i];
				int num = -1;
				int num2 = i - 1;
				if (this._currentOrder.ContainsKey(turnData))
				{
					RibbonController ribbonController = this._currentOrder[turnData];
					dictionary.Add(turnData, ribbonController);
					num = ribbonController.Index;
					ribbonController.Index = num2;
					list.Remove(ribbonController);
				}
				else
				{
					dictionary.Add(turnData, null);
					continue;
				}
				// A positive difference moves the ribbon toward the head. Example: old Index 3 and
				// entry i = 2 give target slot 1 and a difference of 2, so it animates to slot 1.
				int num3 = num - num2;
				if (num3 > 0)
				{
					bool isHead = num2 == -1;
					bool flag = num == 6;
					if (isHead && flag)
					{
						onRibbonReady();
					}
					else
					{
						// A ribbon reaching the head updates the ActiveRibbon sprite and then
						// jumps to the last slot, as in InitializeFirstOrder.
						Vector3 target = isHead ? this.GetHeadPosition() : this.GetFixedPosition(num2);
						dictionary[turnData].MoveTo(target, delegate
						{
							onRibbonReady();
							if (!isHead)
							{
								return;
							}
							this.ActiveRibbon.sprite = this._actorIconDict[order[0].Target];
							dictionary[turnData].transform.localPosition = this.GetFixedPosition(this._fixedRibbonPositions.Count - 1);
						});
					}
				}
				else if (num3 == 0)
				{
					// An unchanged slot is snapped into place, and a head entry is parked in the
					// last slot.
					if (num2 >= 0)
					{
						dictionary[turnData].transform.localPosition = this.GetFixedPosition(num2);
					}
					else
					{
						dictionary[turnData].transform.localPosition = this.GetFixedPosition(this._fixedRibbonPositions.Count - 1);
					}
					onRibbonReady();
				}
				else
				{
					// A negative difference moves the ribbon away from the head to its new slot.
					Vector3 target2 = (num2 == -1) ? this.GetHeadPosition() : this.GetFixedPosition(num2);
					dictionary[turnData].MoveTo(target2, onRibbonReady);
				}
			}
			int num4 = 0;
			int num5 = 0;
			Dictionary<TurnManager.TurnData, RibbonController> dictionary2 = new Dictionary<TurnManager.TurnData, RibbonController>();
			// Gives each new entry an unclaimed ribbon in list order, puts it at the entry's
			// counted slot and slides it up one slot, or to the head for slot 0.
			foreach (TurnManager.TurnData current2 in dictionary.Keys)
			{
				if (dictionary[current2] == null)
				{
					RibbonController ribbonController2 = list[num4];
					dictionary2.Add(current2, ribbonController2);
					ribbonController2.Index = num5;
					ribbonController2.transform.localPosition = this.GetFixedPosition(num5);
					if (num5 - 1 < 0)
					{
						ribbonController2.MoveTo(this.GetHeadPosition(), delegate
						{
							this.ActiveRibbon.sprite = this._actorIconDict[order[0].Target];
							ribbonController2.transform.localPosition = this.GetFixedPosition(this._fixedRibbonPositions.Count - 1);
						});
					}
					else
					{
						ribbonController2.MoveTo(this.GetFixedPosition(num5 - 1), null);
					}
					ribbonController2.UpdateWidget(current2.Target, this._actorIconDict[current2.Target]);
					onRibbonReady();
					num4++;
				}
				num5++;
			}
			// Assignments are gathered in dictionary2 and written back here because dictionary was
			// being enumerated in the loop above.
			using (Dictionary<TurnManager.TurnData, RibbonController>.KeyCollection.Enumerator enumerator2 = dictionary2.Keys.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					TurnManager.TurnData current3 = enumerator2.Current;
					dictionary[current3] = dictionary2[current3];
				}
			}
			this._currentOrder = dictionary;
		}
		/// <summary>
		/// Clears the busy flag before replaying the oldest queued order, so that order starts its
		/// own pass instead of being queued again. The opponent indicator follows the owner of the
		/// first entry in _currentOrder.
		/// </summary>
		private void UpdateComplete()
		{
			this._reOrdering = false;
			if (this._queuedOrders.Count > 0)
			{
				this.UpdateRibbons(this._queuedOrders.Dequeue());
			}
			if (this._currentOrder.Count > 0)
			{
				this.ActiveRibbonOpponentIndicator.SetActive(this._currentOrder.First<KeyValuePair<TurnManager.TurnData, RibbonController>>().Key.Target.OwnerID == "opponent");
			}
		}
		/// <summary>
		/// Subtracts the container's position so the head can serve as a target in the ribbons'
		/// local space.
		/// </summary>
		private Vector3 GetHeadPosition()
		{
			return this.ActiveRibbon.transform.localPosition - this.RibbonContainer.localPosition;
		}
		/// <summary>
		/// Clamps out-of-range indexes to the nearest recorded slot; with five slots, -1 returns
		/// slot 0 and 7 returns slot 4.
		/// </summary>
		private Vector3 GetFixedPosition(int index)
		{
			if (index < 0 || index >= this._fixedRibbonPositions.Count)
			{
				index = Mathf.Clamp(index, 0, this._fixedRibbonPositions.Count - 1);
			}
			return this._fixedRibbonPositions[index];
		}
		/// <summary>
		/// Shows only the first _ribbons.Count entries of the turn order, so order must hold at
		/// least that many.
		/// </summary>
		private void OnTurnOrderChanged(List<TurnManager.TurnData> order)
		{
			List<TurnManager.TurnData> list = new List<TurnManager.TurnData>();
			for (int i = 0; i < this._ribbons.Count; i++)
			{
				list.Add(order[i]);
			}
			this.UpdateRibbons(list);
		}
		public void OnDestroy()
		{
			if (this.Frame != null)
			{
				this.Frame.sprite = null;
			}
			if (this.Background != null)
			{
				this.Background.sprite = null;
			}
			ClearState();
			this._atlasManager.Clear();
		}
        /// <summary>
        /// Returns the controller to its state before Init: busy flag off, slots, orders and icons
        /// cleared, ribbon objects destroyed, and the turn-order listener removed while
        /// BattleManager still exists.
        /// </summary>
        public void ClearState()
        {
            _reOrdering = false;
            _fixedRibbonPositions.Clear();
            _currentOrder.Clear();
            _queuedOrders.Clear();
            _actorIconDict.Clear();
            foreach (ActorController key in _actorIconDict.Keys)
            {
                Sprite sprite = _actorIconDict[key];
                if (sprite != null)
                {
                    Destroy(sprite);
                }
            }
            for (int i = 0; i < _ribbons.Count; i++)
            {
                RibbonController ribbon = _ribbons[i];
                if (ribbon == null)
                {
                    continue;
                }
                Destroy(ribbon.gameObject);
            }
            _ribbons.Clear();
            if (BattleManager.Instance != null)
            {
                BattleManager.Instance.TurnManagerInstance.UnregisterListener(new Action<List<TurnManager.TurnData>>(this.OnTurnOrderChanged));
            }
        }
    }
}
