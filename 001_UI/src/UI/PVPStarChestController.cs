using System.Collections;
using System.Collections.Generic;

using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Star chest panel. It shows progress toward the required star count, animates newly earned
    /// stars after a battle, and claims and opens the chest.
    /// </summary>
    public class PVPStarChestController : MonoBehaviour
    {
        public Image ChestIcon; // unused for now
        public ProgressBarWidgetController ProgressBar;
        public ButtonBaseController OpenButton;
        public Animation TextPulseAnim;
        public FXUIController OpenFX;
        public TimerWidgetController TimerWidget;
        
        private RewardChestBase _currentChest;
        
        private int _stars;
        private int _prevStars;
        private int _required;

        /// <summary>
        /// A stars value of 0 shows the resting state. A positive value shows the bar at the
        /// pre-battle count and waits to animate the gain.
        /// </summary>
        public void Refresh(int stars = 0)
        {
            SetUpProgress(stars);
        }

        public void OnClickOpen()
        {
            // The throbber stays up until the first reward reveals or the claim fails.
            WindowsManager.ShowThrobber("default_throbber", true);

            // Old team and characters are stored before the claim, since the drops may change
            // them.
            CharacterManager.Instance.StoreOldTeamConfig();
            CharacterManager.Instance.StoreCurrentCharacters();

            ProductsManager.Instance.ClaimStarChest((err, response) => 
            {
                if (err == null)
                    OnSuccessfulResponse(response);
                else
                    WindowsManager.HideThrobber("default_throbber", true);
            });
        }

        /// <summary>
        /// Two modes. While the chest token is still unexpired, the button is hidden and the bar is
        /// empty. Otherwise the bar shows the star progress.
        /// </summary>
        private void SetUpProgress(int stars)
        {
            var tokenKey = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetStarChestTokenId();
            var timedToken = InventoryManager.Instance.Inventory.GetToken(tokenKey);
            if (timedToken != null && timedToken.ExpiresAt > ClientManager.Instance.GetUTCTime())
            {
                // If starting / in cooldown, disable buttons and watch for it to expire
                OpenButton.gameObject.SetActive(false);
                ProgressBar.Set(0f, string.Empty);

                // When the cooldown ends, the panel rebuilds in the resting state.
                TimerWidget.Init(timedToken.ExpiresAt, () => 
                {
                    SetUpProgress(0);
                }, false);
            }
            else
            {
                // Get the current star count, clamping at the open limit, and setup the display
                var recipeId = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetPVPStarChestRecipe();
                var requiredCount = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetStarChestRequiredCount();

                //Getting total stars and prior stars
                var totalStars = InventoryManager.Instance.GetQuantity(recipeId); //This CurrentStars variable is the sum of current stars and new stars
                // The inventory total already includes the stars from this battle. For example,
                // with 7 total and stars=3, the bar starts at 4.
                var priorCount = totalStars;


                //If stars greater than 0, it means that we are viewing the chest screen after a battle so a new animation sequence needs to be triggered
                if (stars <= 0)
                {
                    // In the resting state the button shows only once enough stars are held. After
                    // a battle it stays hidden until the animation fills the bar.
                    OpenButton.gameObject.SetActive(totalStars >= requiredCount);
                }
                else
                {
                    //This else is needed because CurrentStars is the sum of currentStars + new stars, so in order to show the bar starting at the proper value, we need to show current stars without new stars
                    priorCount = (totalStars - stars);
                }

                // Clamp for the case where more new stars are reported than the inventory holds,
                // so the bar never goes negative.
                if(priorCount < 0)
                {
                    //Failsafe if there is no stars currently on the inventory but new stars are showing up
                    priorCount = 0;
                }

                //Progress is a fraction ratio
                var progress = 0f;
                // A requiredCount of 0 leaves progress at 0 instead of dividing by zero.
                if (requiredCount > 0)
                    progress = (float)priorCount / (float)requiredCount;

                ProgressBar.Set(progress, priorCount + "/" + requiredCount);
                
                //Toggle on animation sequence
                if (stars > 0)
                {
                    // Cached for StartStarAnimation, because the event handler takes no arguments.
                    _stars = stars;
                    _prevStars = priorCount;
                    _required = requiredCount;

                    //Dependency on battle report to start this animation sequence and not just call it in the scene transtion
                    GameEventsManager.Instance.RegisterListener("ANIMATE_STAR_CHEST_COUNT", StartStarAnimation);
                }
            }
        }

        private void StartStarAnimation()
        {
            // One-shot: unregistering first makes a repeated event fire only once per
            // SetUpProgress.
            GameEventsManager.Instance.UnregisterListener("ANIMATE_STAR_CHEST_COUNT", StartStarAnimation);

            StartCoroutine(StarCountRoutine(_stars, _prevStars, _required));
        }

        private IEnumerator StarCountRoutine(int stars, int prevStars, int required)
        {
            // The target is capped at required. For example, with prev 8, stars 4 and required 10,
            // the bar stops at 10/10.
            var totalBattleStars = prevStars + stars;

            if (totalBattleStars > required)
                totalBattleStars = required;

            ProgressBar.AnimConstantTime = 0.4f; // Use a faster constant time

            // The bar grows one star at a time, and each step waits for its Grow callback before
            // the next begins.
            while (prevStars < totalBattleStars)
            {
                prevStars++;

                // This divides by required without a zero check. A zero required never reaches
                // here, because the cap stops the loop at once.
                var progress = (float)prevStars / (float)required;

                var animating = true;
                ProgressBar.Grow(progress, () => 
                {
                    ProgressBar.SetBarText(prevStars + "/" + required);
                    TextPulseAnim.Play();

                    animating = false;
                });

                while (animating) { yield return null; }
            }

            if (prevStars >= required)
            {
                OpenFX.PlayEC();
                OpenButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Drops are applied to the client before the chest plays, then the same list feeds both
        /// the chest and the reveal screen.
        /// </summary>
        private void OnSuccessfulResponse(ProductDropWrapper response)
        {
            List<TreasureSummaryController.TreasureConfig> treasures = new List<TreasureSummaryController.TreasureConfig>();

            List<IConsumable> consumables = new List<IConsumable>();
            for (int i = 0; i < response.Drops.Count; ++i)
            {
                TreasureSummaryController.TreasureConfig config = new TreasureSummaryController.TreasureConfig(response.Drops[i]);
                treasures.Add(config);
                consumables.Add(config.Treasure);
            }

            Consumables.UpdateClientWithDrops(consumables, "pvp_chest");

            var chestAssetName = "pvp_star_chest";
            RewardChestUtility.CreateAutoOpenChest((chest) => 
            {
                _currentChest = chest;

                var data = new RewardChestBase.RewardChestData();
                data.Rewards = consumables;
                data.Stage = GameObject.Find("SuperCam");
                data.ChestID = chestAssetName;

                _currentChest.Init(data);                
                _currentChest.Open((rewards) =>
                {
                    TreasureOpeningController.TreasureOpeningConfig config = new TreasureOpeningController.TreasureOpeningConfig();
                    config.Treasures = treasures;
                    config.OnReveal = OnRewardReveal;
                    config.OnComplete = OnRevealComplete;

                    RewardChestUtility.ShowTreasureOpenScreen(config, UILayer.POPUP);                    
                });
            });
        }

        private void OnRewardReveal(TreasureSummaryController.TreasureConfig r, int index)
        {
            WindowsManager.HideThrobber("default_throbber", true);
        }

        /// <summary>
        /// After the reveal, the inventory is refetched so the new star count shows. On error the
        /// panel is left as is.
        /// </summary>
        private void OnRevealComplete()
        {
            if(_currentChest != null)
            {
                _currentChest.CleanUp();
            }

            WindowsManager.ShowThrobber("default_throbber", true);

            // Update our inventory to get the new resources from chest opening and get the new star count
            InventoryManager.Instance.GetInventory((err, inventory) => 
            {
                WindowsManager.HideThrobber("default_throbber", true);
                if (err != null)
                    return;

                SetUpProgress(0);
            });
        }

        /// <summary>
        /// Removes the listener in case the animation event never fired.
        /// </summary>
        private void OnDestroy()
        {
            GameEventsManager.Instance.UnregisterListener("ANIMATE_STAR_CHEST_COUNT", StartStarAnimation);
        }
    }
}
