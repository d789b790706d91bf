/*
 * Lists every login-bonus tier in a scroll view and highlights the tier currently being worked
 * toward, scrolling it into view. Init receives whether today's bonus was already claimed before
 * Start builds the configs. The scroll view then pulls cells through CellCount and SetCell. Built
 * cells are remembered so that dragging the list can switch off their card input.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI
{
    public class LoginBonusRewardsPopupController : WindowController, IScrollViewDelegate
    {
		#region Serialized FIelds
		[SerializeField]
        private ScrollView _RewardsScrollView;
		#endregion

        private List<LoginBonusCellController.Config> _cellConfigs = new List<LoginBonusCellController.Config>();

        /// <summary>
        /// Only the keys are read; they hold every cell SetCell has initialised.
        /// </summary>
        private Dictionary<LoginBonusCellController, bool> _cells = new Dictionary<LoginBonusCellController, bool>();

        private bool _claimed;

        protected override void Awake()
        {
            _RewardsScrollView.Delegate = this;
        }

        public void Init(bool claimed)
        {
            _claimed = claimed;
        }

        protected override void Start()
        {
            _cellConfigs.Clear();
            _cells.Clear();

            var days = ClientManager.Instance.User.TotalDailyLogins;
			LoginBonusRewardsData nextReward = GamedataManager.Instance.Gamedata.LoginBonusRewards.GetBonusRewardForCount(days);

            // When already claimed, or when no tier is returned for the current total, the
            // highlight moves to the next tier.
            if(_claimed || nextReward == null){
                nextReward = GamedataManager.Instance.Gamedata.LoginBonusRewards.GetNextBonusReward(days);
            }

            int nextIndex = -1;

            if(GamedataManager.Instance.Gamedata.LoginBonusRewards != null && GamedataManager.Instance.Gamedata.LoginBonusRewards.Items != null){
                List<IConsumable> items = new List<IConsumable>();

                for(int i = 0; i < GamedataManager.Instance.Gamedata.LoginBonusRewards.Items.Count; i ++){
                    var reward = GamedataManager.Instance.Gamedata.LoginBonusRewards.Items[i];
                    var config= new LoginBonusCellController.Config();
                    if(items != null){
                        items.Clear();
                    }
                    items = Consumables.GetRewardConsumables(reward.Rewards);
					// A tier with no reward consumables gets a null Item.
					config.Item = items == null || items.Count <= 0 ? null : items[0];
                    config.CurrentDay = ClientManager.Instance.User.TotalDailyLogins;
                    config.RequiredDays = reward.RequiredDays;
                    // Reference equality with the chosen tier marks the highlighted cell.
                    config.CurrentReward = nextReward == reward;
                    // ShowClaim needs the total to equal the tier's requirement while still
                    // unclaimed, for example a total of 14 on a 14-day tier.
                    config.ShowClaim = days == reward.RequiredDays && !_claimed;

                    if(config.CurrentReward){
                        nextIndex = i;
                    }
                    _cellConfigs.Add(config);    
                }
            }
			
            _RewardsScrollView.SetDirty();
            if(nextIndex > -1){
                _RewardsScrollView.ScrollToIndex(nextIndex, false);
            }
        }

		private void OnEnable(){
			_RewardsScrollView.IsDragging += OnScrollViewDrag;
		}

		private void OnDisable(){
			_RewardsScrollView.IsDragging -= OnScrollViewDrag;
		}

		private void OnScrollViewDrag(bool isDragging){
			foreach(var pair in _cells){
				// Cards take no input while the list is being dragged.
				pair.Key.ToggleInput(!isDragging);
			}
		}
	
        public int CellCount()
        {
            return _cellConfigs.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/24.0_DailyLogin/RewardListWidget";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            var claim = cell.GetComponent<LoginBonusCellController>();
            if (claim != null)
            {
				// ContainsKey keeps each cell once, however often SetCell is called for it.
				if(!_cells.ContainsKey(claim)){
					_cells.Add(claim, false);
				}

                claim.Init(_cellConfigs[index]);
            }
        }
    }
}
