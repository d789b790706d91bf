/*
 * Drives the daily login window. Refresh reads the server UTC time and the user's login counters,
 * and checks a per-user PlayerPrefs timestamp to decide whether today's reward can still be
 * claimed. It then rebuilds the calendar cell configs, the login-bonus card and the reward list.
 * The window is its own scroll view delegate, so the scroll view pulls cells through CellCount and
 * SetCell, and SetCell records which cell is claimable. Claiming runs PlayClaimFlow, which
 * animates the calendar cell and/or bonus card behind an input block, then shows the treasure
 * reveal and refreshes. A timer aimed at the next UTC midnight calls UpdateRewards, which asks the
 * server for daily rewards and refreshes again.
 */
using System;
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;
using TMPro;

namespace UI
{
    public class DailyLoginController : WindowController, IScrollViewDelegate
    {
		#region Editor Variables
#pragma warning disable 0649
        public TextMeshProUGUI TitleText;
        public ScrollView RewardsScrollView;
        public TimerWidgetController TimerWidget;
        public GameObject ClaimLayer;
        public ButtonBaseController ClaimButton;
        public ButtonBaseController CloseButton;
        public LoginBonusCellController LoginBonusItem;
        public FXUIController BonusSwapFXController;
        public FXUIController BonusClaimFXController;
        public FXUIController DailyCellClaimFXController;
        public GameObject NoBonusRewardsText;
#pragma warning restore 0649
		#endregion

        /// <summary>
        /// Prefix of the PlayerPrefs key; Refresh appends the user Id so each account on the device
        /// keeps its own last-seen time.
        /// </summary>
        private const string USER_PREFS_DAILY_LOGIN_LAST_SEEN_KEY = "USER_PREFS_DAILY_LOGIN_LAST_SEEN_KEY";

        /// <summary>
        /// One config per calendar day that has rewards, in scroll-view order; SetCell indexes into
        /// it and CreateRewards searches it for today's day, so SetupCalendar must fill it first.
        /// </summary>
        private List<DailyLoginCellController.Config> _cellConfigs = new List<DailyLoginCellController.Config>();

        /// <summary>
        /// Set by SetCell when the scroll view builds the cell marked Claimable, and cleared when
        /// the claim FX finishes; PlayClaimFlow animates a calendar cell only while this is
        /// non-null.
        /// </summary>
        private DailyLoginCellController _currentClaimableCell = null;

        /// <summary>
        /// True when the stored last-seen time falls on another UTC calendar day, or none is
        /// stored, and there is at least one reward; it drives cell states, the bonus card, the
        /// claim button and whether Close plays the claim flow first.
        /// </summary>
        private bool _showClaimable = false;

        private List<IConsumable> _rewards = new List<IConsumable>();

        /// <summary>
        /// Monthly login day from the user model, matched against each calendar item's Day; -1
        /// until the first Refresh.
        /// </summary>
        private int _currentLoginDay = -1;
        /// <summary>
        /// Total login count used to pick bonus tiers; also -1 until the first Refresh.
        /// </summary>
        private int _totalLoginDays = -1;

        /// <summary>
        /// When true, closing opens the message-of-the-day popup before the base close; Init sets
        /// it and should run before Close.
        /// </summary>
        private bool _openDailyMessageOnClose = true;

        protected override void Awake()
        {
            base.Awake();

			if (RewardsScrollView != null){
				// The window supplies the scroll view's cells, so the delegate has to be in place
				// before SetupCalendar marks the view dirty.
				RewardsScrollView.Delegate = this;
			}
            AudioManager.Instance.PlayFromAudioBank("ui_chain_drop");
        }

        private void OnEnable(){
            // The fade-in listener exists only while the window is enabled, paired with the
            // unregister in OnDisable.
            GameEventsManager.Instance.RegisterListener("ON_MAIN_MODE_FADE_IN", PlayLoginBonusAnimation);
        }

        private void OnDisable(){
            GameEventsManager.Instance.UnregisterListener("ON_MAIN_MODE_FADE_IN", PlayLoginBonusAnimation);
        }

        private void PlayLoginBonusAnimation(){
            // The day-up animation plays only on a claimable day; otherwise the card stays as
            // Refresh built it.
            if(LoginBonusItem != null && _showClaimable){
                LoginBonusItem.PlayDayUpAnimation();
            }
        }

        protected override void Start()
        {
            base.Start();

            // First full build of the UI; later rebuilds come from UpdateRewards, PlayClaimFlow
            // and the post-reveal step.
            Refresh();
        }

        public void Init(bool openDailyMessageOnClose = true){
            _openDailyMessageOnClose = openDailyMessageOnClose;
        }

        private void UpdateRewards(){
            // The throbber stays up until the server replies; both branches of the callback hide
            // it first.
            WindowsManager.ShowThrobber("default_throbber", true);

            ClientManager.Instance.UserService.CheckDailyRewards( (ResponseError err, User user) =>
            {
                WindowsManager.HideThrobber("default_throbber", true);

				if(err == null){
					// Refresh runs after the server call so the login counters and the new UTC day
					// are read fresh.
					Refresh();

                    if(_totalLoginDays != ClientManager.Instance.User.TotalDailyLogins){
                        PlayLoginBonusAnimation();
                    }

                    // Drops are applied to the client only when the new day is claimable and
                    // CreateRewards produced at least one reward.
                    if (_showClaimable && _rewards != null && _rewards.Count > 0)
					{
						Consumables.UpdateClientWithDrops(_rewards, "placeholder");
					}
				}
				else{
					// On error the window closes through the base class, so neither the claim flow
					// nor the message-of-the-day popup runs.
					base.Close();
				}
			});
        }

        public override void Refresh()
        {
            var cultureInfo = ClientManager.Instance.GetCultureInfo();
			if(cultureInfo != null){
                // The title shows the current UTC month name in the client's culture when one is
                // available, otherwise a fixed header.
                TitleText.text = string.Format(LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_HEADER_FORMAT"), ClientManager.Instance.GetUTCDateTime().ToString("MMMM", cultureInfo));
			}
			else{
				TitleText.text = LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_HEADER");
			}

            //create server time
            DateTime utcEpochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // GetUTCTime is treated as seconds since the Unix epoch, so currentTime is the
            // server's UTC time as a DateTime.
            var currentTime = utcEpochTime.AddSeconds(ClientManager.Instance.GetUTCTime());

            // Calculate time until for midnight tomorrow
            DateTime tomorrow = currentTime.AddDays(1);
            // Example: at 23:30 UTC, tomorrow is the next calendar day and this is its 00:00,
            // thirty minutes ahead; the time of day is dropped.
            DateTime tomorrowMidnight = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0, DateTimeKind.Utc);
            // The span is measured from the epoch, so the timer receives the next midnight as
            // epoch seconds, not the seconds remaining; ToUniversalTime leaves this Utc-kind value
            // unchanged.
            var midnightTimeSpan = tomorrowMidnight.ToUniversalTime() - utcEpochTime;
            var roundDownSeconds = Math.Floor(midnightTimeSpan.TotalSeconds);

            if(TimerWidget != null){
				// When the timer reaches that point it calls UpdateRewards, which rechecks with
				// the server and rebuilds for the new day.
				TimerWidget.Init(roundDownSeconds, UpdateRewards, false);	
			}

            // Check for what the last seen day is and determine if claim should be shown.
            string dailyLoginKey = USER_PREFS_DAILY_LOGIN_LAST_SEEN_KEY + ClientManager.Instance.User.Id;
            // No stored key for this user means the window counts the day as claimable.
            if(PlayerPrefs.HasKey(dailyLoginKey)){
                double lastSeenTotalSeconds = 0;
                string lastSeenString = PlayerPrefs.GetString(dailyLoginKey, string.Empty);
                if(!string.IsNullOrEmpty(lastSeenString)){
                    double.TryParse(PlayerPrefs.GetString(dailyLoginKey), out lastSeenTotalSeconds);
                }
                else{
                    // An empty string result falls back to reading the same key as a float.
                    lastSeenTotalSeconds = PlayerPrefs.GetFloat(dailyLoginKey);
                }

                DateTime lastSeenTime = utcEpochTime.AddSeconds(lastSeenTotalSeconds);
                // Only the UTC calendar date is compared. Any difference in day, month or year
                // makes the day claimable, even two times a few minutes apart across midnight.
                if(lastSeenTime.Day != currentTime.Day || lastSeenTime.Month != currentTime.Month || lastSeenTime.Year != currentTime.Year){
                    _showClaimable = true;
                }
                else{
                    _showClaimable = false;
                }
            }
            else{
                _showClaimable = true;
            }

            // Set the last seen, just to be safe.
            PlayerPrefs.SetString(dailyLoginKey, ClientManager.Instance.GetUTCTime().ToString());

            _totalLoginDays = ClientManager.Instance.User.TotalDailyLogins;
            _currentLoginDay = ClientManager.Instance.User.MonthlyLogins;
            if(_currentLoginDay == 0){
                CloseButton.SetState(ButtonState.IDLE);
            }

            // Order matters: SetupCalendar fills _cellConfigs, which CreateRewards then searches
            // for today's cell.
            SetupCalendar();
            SetupBonusReward();

            // Create rewards
            CreateRewards();

            // An empty reward list overrides the date check and disables the claim button; the
            // calendar cells were already configured with the earlier value.
            if (_rewards != null && _rewards.Count <= 0)
            {
                _showClaimable = false;
            }

            if(ClaimButton != null){
                if(_showClaimable){
                    ClaimButton.SetState(ButtonState.IDLE);
                }
                else{
                    ClaimButton.SetState(ButtonState.DISABLED);
                }
            }
        }

        /// <summary>
        /// Builds one cell config per gamedata login item and scrolls to today's cell. With no
        /// items at all, the window closes through this class's Close, which may itself play the
        /// claim flow.
        /// </summary>
        private void SetupCalendar(){
            if (GamedataManager.Instance.Gamedata.DailyLoginRewards != null &&
               GamedataManager.Instance.Gamedata.DailyLoginRewards.Items != null &&
               GamedataManager.Instance.Gamedata.DailyLoginRewards.Items.Count > 0)
            {
                int claimedIndex = -1;
                _cellConfigs.Clear();

                for (int i = 0; i < GamedataManager.Instance.Gamedata.DailyLoginRewards.Items.Count; i++)
                {
                    var item = GamedataManager.Instance.Gamedata.DailyLoginRewards.Items[i];
                    var config = new DailyLoginCellController.Config();
                    config.Day = item.Day;
                    config.SpecialBorder = item.IsMilestoneReward;
                    // Example with current day 5: when claimable, days 1 to 4 are Claimed and day
                    // 5 is Claimable; when not, days 1 to 5 are Claimed. Later days are neither.
                    config.Claimed = item.Day < _currentLoginDay || (item.Day == _currentLoginDay && !_showClaimable);
                    config.Claimable = !config.Claimed && item.Day == _currentLoginDay && _showClaimable;

                    if (config.Claimable)
                    {
                        // The index is the position this config takes in _cellConfigs, which
                        // counts only days with rewards.
                        claimedIndex = _cellConfigs.Count;
                    }

                    // Days with no rewards get no cell at all.
                    if (item.Rewards != null && item.Rewards.Count > 0)
                    {
                        config.Items = Consumables.GetRewardConsumables(item.Rewards);
                        _cellConfigs.Add(config);
                    }
                }

                RewardsScrollView.SetDirty();

                if (claimedIndex > -1)
                {
                    // Scrolls to today's cell.
                    RewardsScrollView.ScrollToIndex(claimedIndex, false);
                }
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Picks the bonus tier to show. On a claimable day it uses the tier returned for the
        /// current total, falling back to the next tier; otherwise it uses the next tier.
        /// </summary>
        private void SetupBonusReward(){
            LoginBonusRewardsData bonusData = null;

            if(GamedataManager.Instance.Gamedata.LoginBonusRewards != null){
                if(_showClaimable){
                    bonusData = GamedataManager.Instance.Gamedata.LoginBonusRewards.GetBonusRewardForCount(_totalLoginDays);
                    if (bonusData == null)
                    {
                        bonusData = GamedataManager.Instance.Gamedata.LoginBonusRewards.GetNextBonusReward(_totalLoginDays);
                    }
                }
                else{
                    bonusData = GamedataManager.Instance.Gamedata.LoginBonusRewards.GetNextBonusReward(_totalLoginDays);
                }
            }

            bool showNoRewards = false;
            if(bonusData != null){
                if(LoginBonusItem != null && bonusData.Rewards != null){
                    var rewards = Consumables.GetRewardConsumables(bonusData.Rewards);
                    if(rewards != null && rewards.Count > 0){
                        var loginConfig = new LoginBonusCellController.Config();
                        loginConfig.Item = rewards[0];
						loginConfig.CurrentDay = _totalLoginDays;
                        loginConfig.RequiredDays = bonusData.RequiredDays;
                        loginConfig.CurrentReward = true;
                        // The card offers a claim only when the total exactly equals the tier's
                        // requirement on a claimable day; for example, total 7 on a 7-day tier
                        // claims, while total 6 shows progress.
                        loginConfig.ShowClaim = _totalLoginDays == bonusData.RequiredDays && _showClaimable;

                        // Passing true for showDelta makes the card show the days remaining rather
                        // than current/required.
                        LoginBonusItem.Init(loginConfig, true);	
                    }
                }
                else{
                    // Missing reward data, or a missing card, counts as no reward. An empty
                    // consumable list leaves the card as it was, with the no-rewards text hidden.
                    showNoRewards = true;
                }
            }
            else{
                showNoRewards = true;
            }

            if(showNoRewards && LoginBonusItem != null){
                // Clears the bonus card when there is no tier to show.
                LoginBonusItem.Init(null);
            }

            if(NoBonusRewardsText != null){
                NoBonusRewardsText.SetActive(showNoRewards);
            }
        }        

        public void OnClickBonusLoginInfo(){
            var popupObj = WindowsManager.Instance.OpenWindow("UI/24.0_DailyLogin/24_3_DailyLogin_RewardList", UILayer.POPUP);
            if(popupObj != null){
                var bonusReward = popupObj.GetComponent<LoginBonusRewardsPopupController>();
                if (bonusReward != null)
                {
                    // The popup takes a claimed flag, so the inverse of _showClaimable is passed.
                    bonusReward.Init(!_showClaimable);
                }
            }
        }

        /// <summary>
        /// Builds the list that is granted and revealed: the bonus tier for today's total first,
        /// then the calendar cell whose day matches the current monthly day.
        /// </summary>
        private void CreateRewards(){
            _rewards.Clear();

            if(GamedataManager.Instance.Gamedata.LoginBonusRewards != null){
				LoginBonusRewardsData loginBonusData = GamedataManager.Instance.Gamedata.LoginBonusRewards.GetBonusRewardForCount(_totalLoginDays);
				if(loginBonusData != null){
					// Bonus rewards are added only when the tier's requirement is at least the
					// total count; for example, total 7 with a 7-day tier adds them.
					if(loginBonusData.RequiredDays >=_totalLoginDays && loginBonusData.Rewards != null){
						_rewards.AddRange(Consumables.GetRewardConsumables(loginBonusData.Rewards));
					}	
				}
            }

            // A day with no matching cell adds no calendar rewards.
            int awardIndex = _cellConfigs.FindIndex(c => c.Day == _currentLoginDay);
            if (_cellConfigs.Count > awardIndex && awardIndex >= 0)
            {
                // Items holds the consumables SetupCalendar built from that day's gamedata
                // rewards.
                _rewards.AddRange(_cellConfigs[awardIndex].Items);
            }
        }

        /// <summary>
        /// Plays the claim animation for whichever of the calendar cell and bonus card is
        /// claimable, keeping input blocked until the FX callback, then runs claimCallback. With
        /// nothing to animate, it refreshes and calls back at once.
        /// </summary>
        public void PlayClaimFlow(Action claimCallback)
        {
            var claimLoginBonus = false;

            if(LoginBonusItem != null){
                // Captured once up front so every branch below uses the same answer.
                claimLoginBonus = LoginBonusItem.IsClaimable();
            }

            if (_currentClaimableCell != null && DailyCellClaimFXController != null)
            {
                // When both are claimable, the bonus FX plays alongside, but only the calendar
                // FX's callback ends the flow.
                if(claimLoginBonus){
                    LoginBonusItem.Claim();
                    if(BonusClaimFXController != null){
                        BonusClaimFXController.PlayEC();
                    }
                }

                // Setup parent to the current claimable cell and play.
                DailyCellClaimFXController.transform.SetParent(_currentClaimableCell.transform, false);
                WindowsManager.Instance.ToggleInputBlock(true);
                // The callback clears the cell reference, lifts the input block and continues the
                // flow; it is registered before the FX starts.
                DailyCellClaimFXController.RegisterCallback(
                    () =>
                    {
                        _currentClaimableCell = null;
                        WindowsManager.Instance.ToggleInputBlock(false);
                        if (claimCallback != null)
                        {
                            claimCallback();
                        }
                    });
                DailyCellClaimFXController.PlayEC();
                _currentClaimableCell.Claim();
            }
            else if(claimLoginBonus && BonusClaimFXController != null){
                WindowsManager.Instance.ToggleInputBlock(true);
                BonusClaimFXController.RegisterCallback(
                    () =>
                    {
                        WindowsManager.Instance.ToggleInputBlock(false);
                        if (claimCallback != null)
                        {
                            claimCallback();
                        }
                    }
                );
                BonusClaimFXController.PlayEC();
                LoginBonusItem.Claim();
            }
            else
            {
                // Nothing to animate: Refresh rebuilds the UI, which on the same UTC day comes out
                // non-claimable, and the callback runs synchronously.
                Refresh();
                if (claimCallback != null)
                {
                    claimCallback();
                }
            }
        }

        public void OnClaimReward()
        {
            // Runs after the treasure screen completes: it rebuilds the UI, then plays the swap FX
            // only if the refreshed bonus card still reports a claim.
            Action postReveal = () =>
            {
                Refresh();
                if (LoginBonusItem != null && LoginBonusItem.IsClaimable() && BonusSwapFXController != null)
                {
                    BonusSwapFXController.PlayEC();
                }
            };

            // Sequence: claim animation, then the reveal screen, then postReveal.
            PlayClaimFlow(() =>
            {
                ClaimReward(postReveal);
            });
        }

        private void ClaimReward(Action callback)
        {
            if (_rewards != null && _rewards.Count >= 0)
            {
				// The reveal gets the rewards in CreateRewards order, unsorted, with the first one
				// auto-played, and runs callback when it completes.
				RewardChestUtility.ShowTreasureOpenScreen(
					new TreasureOpeningController.TreasureOpeningConfig {
					    OnComplete = callback,
					    Treasures = RewardChestUtility.ConsumableToTreasure(_rewards),
					    ShowTreasureSummary = false,
					    PlayFXForEachReward = false,
					    AutoPlayFirstReward = true,
					    SortTreasures = false
					},
					UILayer.POPUP);
            }
        }

        /// <summary>
        /// With a pending claim, the claim animation plays first and the close runs from its
        /// callback; the treasure reveal is not shown on this path.
        /// </summary>
        public void Close()
        {
            Action closeAction = () =>
            {
                if (_openDailyMessageOnClose)
                {
                    WindowsManager.Instance.OpenWindow("UI/9.0_Store/22.1_MessageOfTheDay", UILayer.POPUP);
                }

                base.Close();
            };

            if (_showClaimable)
            {
                PlayClaimFlow(() =>
                {
                    if (closeAction != null)
                    {
                        closeAction();
                    }
                });
            }
            else
            {
                if (closeAction != null)
                {
                    closeAction();
                }
            }
        }

        public int CellCount()
        {
            // One scroll view cell per calendar config.
            return _cellConfigs.Count;
        }

        public string GetCellPath(int index)
        {
            // Every index uses the same cell prefab.
            return "UI/24.0_DailyLogin/DailyLoginWidget";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            var claim = cell.GetComponent<DailyLoginCellController>();
            if (claim != null)
            {
                claim.Init(_cellConfigs[index]);
                // If several cells are claimable, the last one built is the one PlayClaimFlow
                // animates.
                if (_cellConfigs[index].Claimable)
                {
                    _currentClaimableCell = claim;
                }
            }
        }
    }
}
