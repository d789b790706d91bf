/*
 * Drives the quests page of the book. It fetches quests and achievements from the achievement
 * service, loads the quest layout into the book, and shows either the daily tab or the story tab
 * through the layout controller. The two fetched lists are the shared state. Claiming a quest
 * edits the local achievement list and redraws, while a "QUEST_RECEIVED" event fetches both lists
 * again. The methods that fill the list also set the tab buttons' selected states.
 */
using System;
using System.Collections.Generic;
using Client = BELNEZA.Client;
using Holoville.HOTween;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;
using IxmelixAndroid.Scripts.Code.AndroidAdapter;
using BELNEZA.Client.Service;
using BELNEZA.Client.Gamedata;
using Dialogs;
using Client.Utils;
using TMPro;
using BELNEZA.Events;
using UnityEngine.SocialPlatforms;

namespace UI
{
	public class QuestsHudController : BookHudBaseController
	{
		public ButtonBaseController DailyButton;
		public ButtonBaseController StoryButton;
		public GameObject SocialAchievementsButton;

		private BookAchievementsLayoutController _layoutController;

		private List<Quest> _questList;
		private List<Achievement> _achievementList;

		/// <summary>
		/// True while the daily tab is shown; QuestClaimed and RefreshQuests read it to redraw the
		/// same tab.
		/// </summary>
		private bool _isDaily = true;


		public override void SetUpBookLayout(Action onReady)
		{
			//=== SHOW SOCIAL ACHIEVEMENTS
			if(SocialAchievementsButton != null)
			{
				SocialAchievementsButton.SetActive( true );
			}

			//=== GET ACHIEVEMENTS/QUESTS
			ClientManager.Instance.AchievementService.GetAchievements( (err, callback) => 
			{
				// The layout is built only inside this callback, so on a failed fetch nothing is
				// shown and onReady is never called.
				if(err != null)
				{
					Debug.LogError( "Error getting quests" );
					return;
				}

				_questList = callback.Quests;
				_achievementList = callback.Achievements;

				//=== INSTANTIATE LAYOUT
				var layoutPrefab = UIManager.LoadPrefab( "UI/3.0_Quests/QuestLayout", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY );
				_bookController.SetUpLayout( layoutPrefab );

				_layoutController = layoutPrefab.GetComponent<BookAchievementsLayoutController>();
				_layoutController.Init( this, "UI/3.0_Quests/QuestCell" );

				//=== SHOW DAILY
				FilterQuests( QuestType.DAILY );

				//=== EXECUTE CALLBACK WHEN READY
				if(onReady != null)
				{
					onReady();
				}
			});

			//=== SET LISTENER
			GameEventsManager.Instance.RegisterListener( "QUEST_RECEIVED", RefreshQuests );
		}

		public override void OnReady()
		{
			
		}

		public void OnBack()
		{
			GameModeManager.Instance.SetMode( _modeConfig.PrevModeType, _modeConfig.PrevModeData, null, false );
		}

		public void QuestClaimed( Achievement claimed )
		{
			//=== UPDATE LOCAL STORE OF QUESTS
			Achievement found = _achievementList.Find( (achievement) => 
			{
				// Matched by ID, so the entry in the stored list, which the redraw reads, gets the
				// Claimed flag.
				return achievement.ID.Equals(claimed.ID);
			});

			if(found != null)
			{
				found.Claimed = true;
			}

			//=== REFRESH LIST
			if(_isDaily)
			{
				FilterQuests( QuestType.DAILY );
			}
			else
			{
				OnPressStory();
			}
		}

		public void OnPressFilter( string type )
		{
			//=== FIND TYPE
			foreach(QuestType state in Enum.GetValues(typeof(QuestType)))
			{
				// Compares against the enum member's name exactly, so the button's string must
				// match its spelling and case, e.g. "DAILY".
				if(state.ToString() == type)
				{
					//=== SHOW ONLY NODES OF THIS TYPE
					FilterQuests( state );
					return;
				}
			}

			Debug.LogError( "Unknown type: " + type );
		}

		public void OnPressStory()
		{
			//=== SHOW ALL NODES
			List<Achievement> showingList = GamedataManager.Instance.Gamedata.Achievements.GetDisplayAchievements( _achievementList );
			_layoutController.Display( showingList, "ID_3_1_5_MISSIONS_HEADER", null );

			_isDaily = false;

			DailyButton.SetState( ButtonState.IDLE );
			StoryButton.SetState( ButtonState.SELECTED );
		}

		private void FilterQuests( QuestType type )
		{
			//=== FIND DAILY QUEST
			Quest daily = null;
			// Uses the first quest of the requested type. When none exists, the method logs and
			// returns without touching the list, the tab flag or the buttons.
			for(int i = 0; i < _questList.Count; i++)
			{
				if(_questList[i].Type == type)
				{
					daily = _questList[i];
					break;
				}
			}

			if(daily == null)
			{
				Debug.LogError( "Unhandled quest type" );
				return;
			}

			//=== SHOW ONLY ACTIVE/NEW/DAILY
			List<Achievement> showingList = GamedataManager.Instance.Gamedata.Achievements.GetDisplayDailyQuests( daily, _achievementList );
			_layoutController.Display( showingList, "ID_3_1_DAILY_HEADER", daily );

			_isDaily = true;

			DailyButton.SetState( ButtonState.SELECTED );
			StoryButton.SetState( ButtonState.IDLE );
		}

		private void RefreshQuests()
		{
			//=== SHOW THROBBER
			WindowsManager.ShowThrobber( "default_throbber", true );

			//=== GET ACHIEVEMENTS/QUESTS
			ClientManager.Instance.AchievementService.GetAchievements( (err, callback) => 
			{
				//=== HIDE THROBBER
				WindowsManager.HideThrobber( "default_throbber", true );

				// The throbber is hidden before this check, so a failed fetch does not leave it
				// showing.
				if(err != null)
				{
					Debug.LogError( "Error getting quests" );
					return;
				}

				_questList = callback.Quests;
				_achievementList = callback.Achievements;

				//=== REFRESH LIST
				if(_isDaily)
				{
					FilterQuests( QuestType.DAILY );
				}
				else
				{
					OnPressStory();
				}
			});
		}

		public void ShowSocialAchievements()
		{
			if(Social.localUser.authenticated)
			{
				Social.ShowAchievementsUI();
			}
			else
			{
				// The callback ignores the result, so this press only signs the user in, and the
				// achievements screen opens on a later press.
				AuthenticationManager.Instance.Authenticate( (result) => 
				{
					
				}, false );
			}
		}

		/// <summary>
		/// Removes the QUEST_RECEIVED listener, which SetUpBookLayout registers before its fetch
		/// returns.
		/// </summary>
		private void OnDestroy()
		{
			GameEventsManager.Instance.UnregisterListener( "QUEST_RECEIVED", RefreshQuests );
		}
	}
}
