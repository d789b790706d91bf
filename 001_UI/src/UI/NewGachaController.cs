/*
 * Main gacha screen. It lists the unique gacha packs as banner cells and plays the stage effects
 * for purchases. Init finds the "Gacha_Stage" object once, calls Refresh and may start a gacha
 * tutorial step. Refresh locks music, blocks input and asks ProductsManager for the product list.
 * When the list arrives, it either auto-purchases a pending free coin or plays the intro animation
 * and then unblocks input. Banners register themselves in `_bannerControllers` through SetCell,
 * and purchase and coin-toss code relies on that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BELNEZA.Client;
using BELNEZA.Keystone;
using TMPro;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using BELNEZA.FTE;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;

namespace UI
{
	public class NewGachaController : WindowController, IScrollViewDelegate
	{
        public ScrollView ScrollView;
        public Animation anim;

		public Inventory PlayerInventory { get; set; }

        public const string EC_ITEM_QUICK = "ec_gacha_reveal_item_quick_default";
        public const string EC_COMMON_SLOW = "ec_gacha_reveal_common_slow_default";
        public const string EC_COMMON_QUICK = "ec_gacha_reveal_common_quick_default";
        public const string EC_UNCOMMON_SLOW = "ec_gacha_reveal_uncommon_slow_default";
        public const string EC_UNCOMMON_QUICK = "ec_gacha_reveal_uncommon_quick_default";
        public const string EC_RARE_SLOW = "ec_gacha_reveal_rare_slow_default";
        public const string EC_RARE_QUICK = "ec_gacha_reveal_rare_quick_default";
        public const string EC_EPIC_SLOW = "ec_gacha_reveal_epic_slow_default";
        public const string EC_LEGENDARY_SLOW = "ec_gacha_reveal_legendary_slow_default";

		public void Init(MainMode.Config config)
		{
            this._config = config;
            this.ScrollView.Delegate = this;
            // The stage object is looked up only once. FX from PlayCoinToss and PlayFX are loaded
            // under it.
            if(_gachaStage == null) {
				_gachaStage = GameObject.Find("Gacha_Stage");
			}

			this.Refresh();

			if(Setup.FTEEnabled)
			{
				string nextAvailableFTE = BELNEZA.FTE.FtueManager.Instance.GetNextAvailableFTE("fte_gacha", false);
				if (nextAvailableFTE != null)
				{
					BELNEZA.FTE.FtueManager.Instance.StartFTE(nextAvailableFTE);
				}
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			string name = SceneManager.GetActiveScene().name;
			// Music volume comes from the level info entry for the active scene name.
			AudioManager.Instance.PlayMusic("AudioEvent_gacha.prefab", LevelInfoList.Instance.levelInfoList[name].musicVolume);
			AudioManager.Instance.EnableLockMusic(true);
			WindowsManager.Instance.ToggleInputBlock(true);
			ProductsManager.Instance.GetProductsList(delegate(List<Product> list)
			{
                this._catalog = ProductsManager.Instance.GetUniqueGachaPacks();
                this.ScrollView.SetDirty();
                MainMode.Config config = GameModeManager.Instance.CurrentModeData as MainMode.Config;
                // A pending free coin is cleared right after its claim starts, so a later Refresh
                // does not buy it again. In this branch the intro animation is not played here.
                if (config != null && !string.IsNullOrEmpty(config.FreeCoin))
                {
                    StartCoroutine(this.ClaimCoinRoutine(config.FreeCoin));
                    config.FreeCoin = string.Empty;
                }
                else
                {
                    if (BELNEZA.FTE.FtueManager.Instance.InTutorial)
                    {
                        GameEventsManager.Instance.BroadcastMessage("FTE_GACHA_ON_LOAD");
                    }
                    GameModeManager.Instance.GameModeObject.SendMessage("AnimateTopBarIn", SendMessageOptions.DontRequireReceiver);
                    // Input stays blocked through the intro. It is released, and "GachaReady" is
                    // sent, only once the animation finishes.
                    this.Show(delegate
                    {
                        WindowsManager.Instance.ToggleInputBlock(false);
                        GameModeManager.Instance.GameModeObject.SendMessage("GachaReady", SendMessageOptions.DontRequireReceiver);
                    });
                }
                RateMyAppUtil.Trigger();
			});
		}

		/// <summary>
		/// Waits one frame, then buys the first registered banner whose product ID matches. The
		/// input block is released only when such a banner is found.
		/// </summary>
		private IEnumerator ClaimCoinRoutine(string productId)
		{
			yield return null;
			for (int i = 0; i < this._bannerControllers.Count; i++)
			{
				if (this._bannerControllers[i].ProductId.Equals(productId))
				{
					WindowsManager.Instance.ToggleInputBlock(false);
					this._bannerControllers[i].PurchaseProduct();
					yield break;
				}
			}
			yield break;
		}

		public void Show(Action cb)
		{
			base.StartCoroutine(this.anim.PlayWithCallback("GachaWidgetsIntro", delegate()
			{
				cb();
			}));
		}

		public void Hide(Action cb)
		{
			AudioManager.Instance.EnableLockMusic(false);
			base.StartCoroutine(this.anim.PlayWithCallback("GachaWidgetsOutro", delegate()
			{
				cb();
			}));
		}

		/// <summary>
		/// Reloads the products and rebuilds the pack list before invoking the callback.
		/// </summary>
		public void OnPurchase(Action callback)
		{
			ProductsManager.Instance.GetProductsList(delegate(List<Product> list)
			{
				this._catalog = ProductsManager.Instance.GetUniqueGachaPacks();
                this.ScrollView.SetDirty();
				callback();
			});
		}

		public void ToggleGachaSelection(bool on)
		{
            for (int i = 0; i < this._bannerControllers.Count; i++)
            {
                this._bannerControllers[i].ToggleButton(on);
            }
		}

		/// <summary>
		/// An empty effect name falls back to the default bronze coin toss. If the effect cannot be
		/// loaded, the callback runs at once. Otherwise the effect plays once and the callback is
		/// delayed by the effect's length.
		/// </summary>
		public void PlayCoinToss(string ecfx, Action callback)
		{
			if (string.IsNullOrEmpty(ecfx))
			{
				ecfx = "ec_gacha_cointoss_bronze_regular";
			}
			FX fx = FXManager.Instance.LoadFX(ecfx, this._gachaStage, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			if (fx == null)
			{
				if (callback != null)
				{
					callback();
				}
				return;
			}
			fx.loop = false;
			fx.Play();
			GameplayUtility.Delay(null, fx.length, callback);
		}

		public void PlayFX(string move)
		{
			FX fx = null;
			fx = FXManager.Instance.LoadFX(move, this._gachaStage, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

			// A missing effect is skipped with no callback or error.
			if(fx == null)
				return;

			fx.Play();
		}

		public int CellCount()
		{
			return this._catalog.Count;
		}

		public string GetCellPath(int index)
		{
			return "UI/9.0_Store/GachaWidget";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			NewGachaWidgetController component = cell.GetComponent<NewGachaWidgetController>();
			component.Init(this._catalog[index], this);
			// Scroll cells can be reused, so each banner is added only once.
			if (!this._bannerControllers.Contains(component))
			{
				this._bannerControllers.Add(component);
			}
		}

		private MainMode.Config _config;

		private GameObject _gachaStage;

		private List<CatalogData> _catalog = new List<CatalogData>();

		/// <summary>
		/// Every banner ever set up by this controller. ToggleGachaSelection and ClaimCoinRoutine
		/// iterate it.
		/// </summary>
		private List<NewGachaWidgetController> _bannerControllers = new List<NewGachaWidgetController>();
	}
}
