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
	// Token: 0x020002CE RID: 718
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

		// Token: 0x06002B9A RID: 11162 RVA: 0x0011EB6C File Offset: 0x0011CF6C
		public void Init(MainMode.Config config)
		{
            this._config = config;
            this.ScrollView.Delegate = this;
            // The stage is looked up by name only once and then cached. Every effect spawned by
            // this controller is parented to it.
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

		// Token: 0x06002B9B RID: 11163 RVA: 0x0011EBD0 File Offset: 0x0011CFD0
		public override void Refresh()
		{
			base.Refresh();
			string name = SceneManager.GetActiveScene().name;
			AudioManager.Instance.PlayMusic("AudioEvent_gacha.prefab", LevelInfoList.Instance.levelInfoList[name].musicVolume);
			AudioManager.Instance.EnableLockMusic(true);
			WindowsManager.Instance.ToggleInputBlock(true);
			// The input block turned on above is released only in the Show callback. In the
			// free-coin branch it is released inside ClaimCoinRoutine, and only if a matching
			// banner is found.
			ProductsManager.Instance.GetProductsList(delegate(List<Product> list)
			{
                // Refreshing the product list gives a fresh catalog. Banner cells are then reused
                // through SetCell.
                this._catalog = ProductsManager.Instance.GetUniqueGachaPacks();
                this.ScrollView.SetDirty();
                MainMode.Config config = GameModeManager.Instance.CurrentModeData as MainMode.Config;
                if (config != null && !string.IsNullOrEmpty(config.FreeCoin))
                {
                    StartCoroutine(this.ClaimCoinRoutine(config.FreeCoin));
                    // The free coin is cleared after the claim starts so that a later Refresh does
                    // not claim it again.
                    config.FreeCoin = string.Empty;
                }
                else
                {
                    if (BELNEZA.FTE.FtueManager.Instance.InTutorial)
                    {
                        GameEventsManager.Instance.BroadcastMessage("FTE_GACHA_ON_LOAD");
                    }
                    GameModeManager.Instance.GameModeObject.SendMessage("AnimateTopBarIn", SendMessageOptions.DontRequireReceiver);
                    this.Show(delegate
                    {
                        WindowsManager.Instance.ToggleInputBlock(false);
                        GameModeManager.Instance.GameModeObject.SendMessage("GachaReady", SendMessageOptions.DontRequireReceiver);
                    });
                }
                RateMyAppUtil.Trigger();
			});
		}

		// Token: 0x06002B9C RID: 11164 RVA: 0x0011EBEA File Offset: 0x0011CFEA
		private IEnumerator ClaimCoinRoutine(string productId)
		{
			// Waits one frame so that the scroll view can build its banner cells after SetDirty
			// before they are searched.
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

		// Token: 0x06002B9D RID: 11165 RVA: 0x0011EC0C File Offset: 0x0011D00C
		public void Show(Action cb)
		{
			base.StartCoroutine(this.anim.PlayWithCallback("GachaWidgetsIntro", delegate()
			{
				cb();
			}));
		}

		// Token: 0x06002B9E RID: 11166 RVA: 0x0011EC40 File Offset: 0x0011D040
		public void Hide(Action cb)
		{
			// Releases the music lock that Refresh turned on.
			AudioManager.Instance.EnableLockMusic(false);
			base.StartCoroutine(this.anim.PlayWithCallback("GachaWidgetsOutro", delegate()
			{
				cb();
			}));
		}

		// Token: 0x06002B9F RID: 11167 RVA: 0x0011EC71 File Offset: 0x0011D071
		public void OnPurchase(Action callback)
		{
			// Refetches the products after a purchase so that changed packs are shown before the
			// caller continues.
			ProductsManager.Instance.GetProductsList(delegate(List<Product> list)
			{
				this._catalog = ProductsManager.Instance.GetUniqueGachaPacks();
                this.ScrollView.SetDirty();
				callback();
			});
		}

		// Token: 0x06002BA0 RID: 11168 RVA: 0x0011EC93 File Offset: 0x0011D093
		public void ToggleGachaSelection(bool on)
		{
            for (int i = 0; i < this._bannerControllers.Count; i++)
            {
                this._bannerControllers[i].ToggleButton(on);
            }
		}

		// Token: 0x06002BA1 RID: 11169 RVA: 0x0011ECC4 File Offset: 0x0011D0C4
		public void PlayCoinToss(string ecfx, Action callback)
		{
			if (string.IsNullOrEmpty(ecfx))
			{
				// A null or empty effect name falls back to the default bronze coin toss.
				ecfx = "ec_gacha_cointoss_bronze_regular";
			}
			FX fx = FXManager.Instance.LoadFX(ecfx, this._gachaStage, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			// If the effect fails to load, the callback still runs at once so the purchase flow
			// does not stall.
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

		// Token: 0x06002BA2 RID: 11170 RVA: 0x0011ED28 File Offset: 0x0011D128
		public void PlayFX(string move)
		{
			FX fx = null;
			fx = FXManager.Instance.LoadFX(move, this._gachaStage, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

			if(fx == null)
				return;

			fx.Play();
		}

		// Token: 0x06002BA3 RID: 11171 RVA: 0x0011ED5D File Offset: 0x0011D15D
		public int CellCount()
		{
			return this._catalog.Count;
		}

		// Token: 0x06002BA4 RID: 11172 RVA: 0x0011ED6A File Offset: 0x0011D16A
		public string GetCellPath(int index)
		{
			return "UI/9.0_Store/GachaWidget";
		}

		// Token: 0x06002BA5 RID: 11173 RVA: 0x0011ED74 File Offset: 0x0011D174
		public void SetCell(int index, ScrollViewCell cell)
		{
			NewGachaWidgetController component = cell.GetComponent<NewGachaWidgetController>();
			component.Init(this._catalog[index], this);
			// Recycled cells are already in the list, so the list holds each banner component only
			// once.
			if (!this._bannerControllers.Contains(component))
			{
				this._bannerControllers.Add(component);
			}
		}

		// Token: 0x04002B28 RID: 11048
		private MainMode.Config _config;

		// Token: 0x04002B29 RID: 11049
		private GameObject _gachaStage;

		// Token: 0x04002B2D RID: 11053
		private List<CatalogData> _catalog = new List<CatalogData>();

		// Token: 0x04002B2E RID: 11054
		private List<NewGachaWidgetController> _bannerControllers = new List<NewGachaWidgetController>();
	}
}
