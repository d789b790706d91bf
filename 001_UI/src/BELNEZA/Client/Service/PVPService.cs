/*
 * Runs one PvP match's client side against the game server through ClientManager's client, from
 * matchmaking to completion. A socket match request is backed by a timeout and an error path that
 * both fall back to an HTTP async request; training and reconnect requests also end in InitMatch,
 * which stores the match id, seeds the shared RNG, resets per-match flags and subscribes to server
 * push messages. During play, SendAction and SendMatchReady post snapshots of the battle state,
 * and incoming messages are matched against _matchID before they drive BattleManager. A per-actor
 * turn timer escalates to a countdown popup, which then times out the local player or probes the
 * opponent's connection. SendMatchComplete unsubscribes the push handlers it lists, stops the
 * timer and posts the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BELNEZA.Client.Service
{
	public class PVPService
	{
		#region Variables

		/// <summary>
		/// Values of PVPAction.action_id that OnAction switches on: "stunned" is ignored,
		/// "timedout" runs the opponent timeout, and any other id is treated as an ability to
		/// replay.
		/// </summary>
		public const string ACTION_STUNNED = "stunned";
		public const string ACTION_TIMEDOUT = "timedout";
		public const string ACTION_ACT = "act";

		/// <summary>
		/// Turn timer lengths in seconds; an opponent's turn gets one second more than the player's
		/// own (11 vs 10). StartTurnTimer always asks for the long variants.
		/// </summary>
		private static float LONG_TIMEOUT = 10f;
		private static float SHORT_TIMEOUT = 0.1f;
		private static float OPP_LONG_TIMEOUT = 11f;
		private static float OPP_SHORT_TIMEOUT = 1f;

		// server messages
		private static string MATCH_FOUND_MESSAGE = "matchFound";
		/// <summary>
		/// Push event names passed to Client.On and Client.Off; InitMatch subscribes the in-match
		/// ones and WaitForMatch subscribes matchFound.
		/// </summary>
		private static string PVP_ACTION_MESSAGE = "pvpAction";
		private static string START_GAME = "startGame";
		private static string DESYNC_MESSAGE = "desync";
		private static string RESYNC_MESSAGE = "resync";
		private static string TARGET_CHANGED = "retarget";
		private static string OPP_QUIT_MESSAGE = "oppQuit";
		private static string OPP_DISCONNECTED_MESSAGE = "oppDisconnected";
		private static string OPP_RECONNECTED_MESSAGE = "oppReconnected";
		private static string MATCH_COMPLETE = "matchComplete";
		private static string EMOTE_MESSAGE = "emote";
		private static string CHECK_CONNECTION_MESSAGE = "checkConnection";
		private static string CONNECTION_VERIFIED_MESSAGE = "connectionVerified";

		public static bool ShowDesyncWarning = false;

		/// <summary>
		/// Null until InitMatch runs; OnMatchFound refuses to start a second match while it is set,
		/// and the WaitForMatch timeout only fires while it is still null.
		/// </summary>
		private string _matchID = null;
		/// <summary>
		/// Caller's match callback, stored by the request methods and invoked from OnMatchFound on
		/// success or directly on an async or training request error.
		/// </summary>
		private Action<MatchFoundResponse, ResponseError> _cb = null;

		private bool _desync = false;
		private bool _isReady = false;
		private bool _forfeit = false;
		private bool _async = false;
		private bool _isTrainerMatch = false;
		private bool _waitingForConnection = false;

		/// <summary>
		/// Turn count sent with the last action or ready message, used as the start of the next
		/// output range; -1 after InitMatch.
		/// </summary>
		private int _lastTurn = -1;

		/// <summary>
		/// Delay coroutine owned by BattleManager; StopTurnTimer and OnMinimize stop it,
		/// StartTurnTimer and OnMaximize replace it.
		/// </summary>
		private Coroutine _turnTimerRoutine = null;

		/// <summary>
		/// Cached yield instructions so the coroutines below reuse one object per wait length
		/// instead of allocating on each yield.
		/// </summary>
		WaitForSeconds _longWait = new WaitForSeconds(LONG_TIMEOUT);
		WaitForSeconds _shortWait = new WaitForSeconds(SHORT_TIMEOUT);
		WaitForSeconds _oppLongWait = new WaitForSeconds(OPP_LONG_TIMEOUT);
		WaitForSeconds _oppShortWait = new WaitForSeconds(OPP_SHORT_TIMEOUT);
		WaitForSeconds _pvpReadyWait = new WaitForSeconds(2f);
		WaitForSeconds _pvpOppEnterWait = new WaitForSeconds(2f);
		WaitForSeconds _pvpOppLeftWait = new WaitForSeconds(2f);
		/// <summary>
		/// Turn count of the last opponent timeout handled by DoOpponentTimeout; reset to -1 by
		/// InitMatch.
		/// </summary>
		int _turnTimedOut = -1;
		/// <summary>
		/// Opponent actions that arrive before _isReady is true; OnStartGame replays them.
		/// </summary>
		Queue<PVPAction> _queuedActions = new Queue<PVPAction>();

		/// <summary>
		/// Countdown popup, loaded once from a prefab and then shown and hidden rather than
		/// reloaded.
		/// </summary>
		private PVPTimeoutController _timeoutPopup = null;
		private IDisposable _matchRequestTimer = null;
		/// <summary>
		/// Actor whose turn the running timer watches; the countdown only acts if this actor still
		/// holds the turn.
		/// </summary>
		private ActorController _timeoutFocus = null;

		// timer variables
		private DateTime _timerStartTime;
		/// <summary>
		/// Start time, active flag and wait length together let OnMaximize work out how much of the
		/// turn timer is left after the app was in the background.
		/// </summary>
		private bool _timerActive = false;
		private float _currentWaitTime = 0f;
		private bool _minimized = false;

		// disconnect variables
		private bool _waitingForConnectionVerify = false;
		/// <summary>
		/// Set by OnOppDisconnect and cleared by any incoming action or a reconnect; while set, an
		/// enemy PC's turn skips straight to the countdown.
		/// </summary>
		private bool _opponentDisconnected = false;

		#endregion

		public PVPService()
		{

		}

		// Gets whether or not this match is ready to start
		public bool IsReady
		{
			get { return _isReady; }
		}

		// Gets the ID of the current match
		public string MatchID
		{
			get { return _matchID; }
		}

		// Gets the opponent's information
		public PlayerInfo OpponentInfo { get; private set; }

		// Gets the player's information
		public PlayerInfo PCInfo { get; private set; }

		// Gets whether or not the current match is a training match
		public bool IsTrainerMatch
		{
			get { return _isTrainerMatch; }
		}

		// Gets whether or not the current match is async
		public bool IsAsync
		{
			get { return _async; }
		}

		#region Requests

		// Sends a match request to find a player of similar level, callback invoked once match has been found
		public void SendMatchRequest(Action<MatchFoundResponse, ResponseError> callback, List<string> team)
		{
			// Stored before anything is sent, so an async fallback or matchFound push that arrives
			// quickly still reaches the caller.
			_cb = callback;

			//Set _isReady to false to make ClientManager.Instance.PVPService.IsReady return false until OnMatchFound is called.
			//We don't count on "OnMatchFound" to be able to set the _isReady flag due to "_matchID != null" checks on there
			_isReady = false;
			_isTrainerMatch = false;
			_matchID = null;

			//Since WaitForMatch can invoke async right away we are going to set the callback further now, else it takes ~gamedata.Constants.PVPMatchSendAsyncTimeoutSeconds
			WaitForMatch(GamedataManager.Instance.Gamedata.Constants.GetPVPMatchSendAsyncTimeoutSeconds(),
				delegate() { // time out - try async
					// Runs only if no matchFound push has set _matchID within the configured
					// number of seconds.
					SendAsyncMatchRequest(team);
				});

			// A socket error falls back to the async request at once. A successful reply is only
			// acted on when the server marks the match async; otherwise the match arrives later
			// through the matchFound push that WaitForMatch subscribed.
			ClientManager.Instance.Client
				.At("/match/request")
				.ForceSocket()
				.Background()
				.Body(team)
				.Post<OZResponseWrapper<MatchFoundResponse>>(
					delegate(ResponseError err, OZResponseWrapper<MatchFoundResponse> res)
					{
						if (err != null)
						{
							SendAsyncMatchRequest(team);
							return;
						}

						if (res != null && res.result != null && res.result.IsAsync == true)
						{
							OnMatchFound(null, res.result);
						}
					});
		}

		/// <summary>
		/// Requests an async match over HTTP; an error goes straight to the stored callback, and
		/// success goes through OnMatchFound like a pushed match.
		/// </summary>
		private void SendAsyncMatchRequest(List<string> team)
		{
			//Set _isReady to true so ClientManager.Instance.PVPService.IsReady returns true when the async match request is created (next command) which does not trigger OnMatchFound as the websockets one does
			_isReady = true;

			ClientManager.Instance.Client
				.At("/match/request/async")
				.ForceHTTP()
				.Body(team)
				.Post<OZResponseWrapper<MatchFoundResponse>>(
					delegate(ResponseError err, OZResponseWrapper<MatchFoundResponse> res)
					{
						// On error the stored callback is invoked with the error and no
						// result.
						if (err != null)
						{
							if (_cb != null)
								_cb(null, err);
							return;
						}

						OnMatchFound(null, res.result);
					});
		}

		// Sends a training match request, callback invoked once match has been found
		public void SendTrainingMatchRequest(Action<MatchFoundResponse, ResponseError> callback, List<string> team)
		{
			// Training matches skip the socket wait and timeout; errors go to the stored callback
			// and success goes through OnMatchFound, which sets _isReady again for trainer
			// matches.
			_cb = callback;

			//Reset play id
			_matchID = null;
			//Ready flag
			_isReady = true;

			ClientManager.Instance.Client
				.At("/match/request/train")
				.Body(team)
				.Post<OZResponseWrapper<MatchFoundResponse>>(
					delegate(ResponseError err, OZResponseWrapper<MatchFoundResponse> res)
					{
						if (err != null)
						{
							if (_cb != null)
								_cb(null, err);
							return;
						}

						OnMatchFound(null, res.result);
					});
		}

		public void SendMatchReconnect(Action<MatchReconnectMessage> callback)
		{
			// With reconnecting turned off in Setup, the callback gets null at once and no request
			// is sent.
			if (Setup.ReconnectMatch == false)
			{
				if (callback != null)
					callback(null);
				
				return;
			}

			var body = new Dictionary<string, string>();
			body["match_id"] = string.Empty;

			ClientManager.Instance.Client
				.At("/match/reconnect")
				.Body(body)
				.Get<OZResponseWrapper<MatchReconnectMessage>>(
					delegate(ResponseError err, OZResponseWrapper<MatchReconnectMessage> res)
					{
						// Both a transport error and an empty result are reported to the callback
						// as null.
						if (err != null || res.result == null)
						{
							if (callback != null)
								callback(null);

							return;
						}

						// Turns is replaced by an empty list when missing, so callers can iterate
						// it without a null check.
						if (res.result.Turns == null)
						{
							res.result.Turns = new List<OutputData>();
						}

						//Since we now ingest the turn count we need to do this before we trigger onMatchFound
						OnReconnect(null, res.result);

						if (callback != null)
							callback(res.result);
					});
		}

		public void SendMatchRequestCancel(Action callback)
		{
			// Stops the matchmaking timeout and the matchFound subscription before asking the
			// server to cancel, so neither can fire during the cancel.
			StopWaitingForMatch();

			var body = new Dictionary<string, string>();
			body["match_id"] = _matchID;

			ClientManager.Instance.Client
				.At("/match/cancel")
				.Body(body)
				.Post<BaseResponseWrapper>(
					delegate(ResponseError err, BaseResponseWrapper res)
					{
						// The callback runs whatever the server answers, errors included.
						callback();
					});
		}

		/// <summary>
		/// Sends a match forfeit, then completes the match.
		/// </summary>
		/// <param name="stars">Stars.</param>
		/// <param name="callback">Callback.</param>
		public void SendMatchForfeit(int stars, Action<ResponseError, PVPMatchCompleteResponse> callback)
		{
			// Setting _forfeit ends WaitingForReadyRoutine's resend loop on its next check.
			_forfeit = true;

			var body = new Dictionary<string, string>();
			body["match_id"] = _matchID;

			ClientManager.Instance.Client
				.At("/match/forfeit")
				.Body(body)
				.Post<BaseResponseWrapper>(delegate(ResponseError err, BaseResponseWrapper res) // we don't care
				{
					// Match completion is sent with result 0 whatever the forfeit reply was.
					SendMatchComplete(0, stars, callback);
				});
		}

		public void SendMatchComplete(int result, int stars, Action<ResponseError, PVPMatchCompleteResponse> callback)
		{
			// Handlers are removed before the completion request is posted, so those push messages
			// are no longer dispatched to this service while it finishes.
			ClientManager.Instance.Client.Off(MATCH_FOUND_MESSAGE);
			ClientManager.Instance.Client.Off(MATCH_COMPLETE);
			ClientManager.Instance.Client.Off(EMOTE_MESSAGE);
			ClientManager.Instance.Client.Off(OPP_QUIT_MESSAGE);
			ClientManager.Instance.Client.Off(RESYNC_MESSAGE);
			ClientManager.Instance.Client.Off(START_GAME);
			ClientManager.Instance.Client.Off(TARGET_CHANGED);
			ClientManager.Instance.Client.Off(OPP_DISCONNECTED_MESSAGE);
			ClientManager.Instance.Client.Off(OPP_RECONNECTED_MESSAGE);
			ClientManager.Instance.Client.Off(CHECK_CONNECTION_MESSAGE);
			ClientManager.Instance.Client.Off(CONNECTION_VERIFIED_MESSAGE);
			ClientManager.Instance.Client.Off(DESYNC_MESSAGE);

			StopTurnTimer();

			var body = new Dictionary<string, object>();
			body["match_id"] = _matchID;
			body["result"] = result;
			body["stars"] = stars;
			// The opponent's stars are always reported as 0.
			body["opp_stars"] = 0;
			body["char"] = CharacterManager.Instance.SelectedCharacter;

			ClientManager.Instance.Client
				.At("/match/complete")
				.Body(body)
				.Post<OZResponseWrapper<PVPMatchCompleteResponse>>(
					delegate(ResponseError err, OZResponseWrapper<PVPMatchCompleteResponse> res)
					{
						// Three outcomes reach the callback: (error, null), (null, null) for a
						// missing response, or (null, result).
						if (err != null)
						{
							if (callback != null)
								callback(err, null);
							return;
						}

						if (res == null)
						{
							if (callback != null)
								callback(null, null);
							return;
						}

						if (callback != null)
							callback(null, res.result);
					});
		}

		public void SendAction(string actionID, int sourcePos, int targetPos)
		{

            // Builds a state snapshot to go with the action: equipped abilities for both slots,
            // empowered abilities per actor and every active property on every pooled actor.
            List<EquippedAbilityData> equip = GetEquippedAbilitySet();
            List<EmpoweredAbilityData> empowered_list = new List<EmpoweredAbilityData>();
            List<int> keys = new List<int>(BattleManager.Instance.EmpoweredAbilities.Keys);
            // The key list is copied before iterating, so the dictionary is not enumerated
            // directly.
            foreach (int actor_id in keys)
            {
                List<string> ability_ids = BattleManager.Instance.EmpoweredAbilities[actor_id];
                for (int i = 0; i < ability_ids.Count; i++)
                {
                    EmpoweredAbilityData e = new EmpoweredAbilityData();
                    e.ActorUID = actor_id;
                    e.AbilityID = ability_ids[i];

                    var actor = BattleManager.Instance.Factory.GetActorByUniqueID(actor_id);
                    // An empowered ability is left out when its actor or ability can no longer be
                    // found, so the sent list can be shorter than the stored one.
                    if (actor == null) continue;

                    var ability = actor.GetAbility(e.AbilityID);
                    if (ability == null) continue;

                    e.Count = ability.EmpowermentCount;

                    empowered_list.Add(e);
                }
            }

            List<ActivePropertyData> active_props = new List<ActivePropertyData>();
            for (int i = 0; i < BattleManager.Instance.Factory.ActorPool.Count; i++)
            {
                var actor = BattleManager.Instance.Factory.ActorPool[i];
                if (actor == null) continue;

                Dictionary<ActorPropertiesControl.ActiveProperty, int> props = actor.PropertiesControl.GetActive();
                if (props == null) continue;

                List<object> active_keys = new List<object>(props.Keys);
                // Keys are copied into an object list and cast back in the foreach; entries with
                // no key or no Property are skipped.
                foreach (ActorPropertiesControl.ActiveProperty acc in active_keys)
                {
                    if (acc == null) continue;
                    if (acc.Property == null) continue;

                    ActivePropertyData data = new ActivePropertyData();
                    data.GameTurnAdded = acc.GameTurnAdded;
                    data.PropertyID = acc.Property.ID;

                    // SourceUID and TargetUID keep their default value when the property has no
                    // source or target actor.
                    if (acc.Source != null)
                        data.SourceUID = (int)acc.Source.UniqueGameID;

                    if (acc.Target != null)
                        data.TargetUID = (int)acc.Target.UniqueGameID;

                    data.TotalApplied = acc.TotalApplied;
                    // Expiry is the dictionary value stored against the active property.
                    data.Expiry = props[acc];

                    data.AffinityIconActiveProperty = acc.AffinityIconActiveProperty;
                    data.AffinityIconID = acc.AffinityIconID;

                    active_props.Add(data);
                }
            }
            PVPAction msg = new PVPAction
            {
                action_id = actionID,
                pos_index = sourcePos,
                target = targetPos,
                EquippedAbilities = equip,
                EmpoweredAbilities = empowered_list,
                ActiveProperties = active_props,
            };

			SendAction(msg);
		}

		public void SendAction(PVPAction m)
		{
			// Stopping the timer first means no timeout fires after the local player has acted.
			StopTurnTimer();

			if (ClientManager.Instance == null) return;

			// Stamps the match id and the local turn position, then attaches output from one turn
			// before the last sent turn up to now; for example, with _lastTurn 3 and TurnCount 5
			// it asks for 2 to 5.
			m.match_id = _matchID;
			m.TurnCount = BattleManager.Instance.TurnCount;
			m.TurnIndex = BattleManager.Instance.TurnManagerInstance.TurnIndex;
			m.Output = OutputManager.GetAllOutputData(_lastTurn - 1, m.TurnCount);

			_lastTurn = m.TurnCount;
			// _lastTurn now marks the sent turn, so the next message's output range starts after
			// it.
			_currentWaitTime = LONG_TIMEOUT;

			// Sent fire-and-forget; the reply and any error are ignored.
			ClientManager.Instance.Client
				.At("/match/act")
				.Body(m)
				.Post<BaseResponseWrapper>(delegate(ResponseError err, BaseResponseWrapper res) { });
		}

		// Sends a player emote, player emotes won't work in async PvP
		public void SendEmote(string emoteId)
		{
			// Emotes are not sent in async matches.
			if (_async) return;

			PlayerEmoteMessage body = new PlayerEmoteMessage();
			body.match_id = _matchID;
			body.id = emoteId;

			ClientManager.Instance.Client
				.At("/match/emote")
				.Body(body)
				.Post<BaseResponseWrapper>(delegate(ResponseError err, BaseResponseWrapper res) { });
		}

		public void SendMatchReady()
		{
			// Sends the same kind of snapshot as SendAction, plus each actor's own turn count, so
			// both sides can line up before play resumes.
			if (BattleManager.Instance == null) return;

			List<EmpoweredAbilityData> empowered_list = new List<EmpoweredAbilityData>();
			List<int> keys = new List<int>(BattleManager.Instance.EmpoweredAbilities.Keys);
			foreach (int actor_id in keys)
			{
				List<string> ability_ids = BattleManager.Instance.EmpoweredAbilities[actor_id];
				for (int i = 0; i < ability_ids.Count; i++)
				{
					EmpoweredAbilityData e = new EmpoweredAbilityData();
					e.ActorUID = actor_id;
					e.AbilityID = ability_ids[i];

					var factory = BattleManager.Instance.Factory;
					var actor = factory.GetActorByUniqueID(actor_id);
					if (actor == null) continue;

					var ability = actor.GetAbility(e.AbilityID);
					if (ability == null) continue;

					e.Count = ability.EmpowermentCount;

					empowered_list.Add(e);
				}
			}

			List<ActivePropertyData> active_props = new List<ActivePropertyData>();
			for (int i = 0; i < BattleManager.Instance.Factory.ActorPool.Count; i++)
			{
				var actor = BattleManager.Instance.Factory.ActorPool[i];
				if (actor == null) continue;

				Dictionary<ActorPropertiesControl.ActiveProperty, int> props = actor.PropertiesControl.GetActive();
				if (props == null) continue;

				List<object> active_keys = new List<object>(props.Keys);
				foreach (ActorPropertiesControl.ActiveProperty acc in active_keys)
				{
					if (acc == null) continue;
					if (acc.Property == null) continue;

					ActivePropertyData data = new ActivePropertyData();
					data.GameTurnAdded = acc.GameTurnAdded;
					data.PropertyID = acc.Property.ID;

					if (acc.Source != null) 
						data.SourceUID = (int)acc.Source.UniqueGameID;

					if (acc.Target != null)
						data.TargetUID = (int)acc.Target.UniqueGameID;

					data.TotalApplied = acc.TotalApplied;
					data.Expiry = props[acc];

					data.AffinityIconActiveProperty = acc.AffinityIconActiveProperty;
					data.AffinityIconID = acc.AffinityIconID;

					active_props.Add(data);
				}
			}

			// Six zero slots indexed by actor UniqueGameID; for example, an actor with id 3 and
			// TurnCount 2 sets slot 3 to 2, and slots with no actor stay 0.
			List<int> turn_counts = new List<int>();
			for (int i = 0; i < 6; i++)
				turn_counts.Add(0);

			for (int i = 0; i < BattleManager.Instance.Factory.ActorPool.Count; i++)
			{
				var actor = BattleManager.Instance.Factory.ActorPool[i];
				if (actor == null) continue;
				turn_counts[(int)actor.UniqueGameID] = actor.TurnCount;
			}

			var body = new Dictionary<string, object>();
			body["match_id"] = _matchID;
			body["equipped_abilities"] = GetEquippedAbilitySet();
			body["output"] = OutputManager.GetAllOutputData(_lastTurn - 1, BattleManager.Instance.TurnCount);
			body["turn_count"] = BattleManager.Instance.TurnCount;
			body["turn_index"] = BattleManager.Instance.TurnManagerInstance.TurnIndex;
			body["empowered"] = empowered_list;
			body["active_properties"] = active_props;
			body["actor_turn_counts"] = turn_counts;
			// Advances _lastTurn just like SendAction, so each resend of the ready message only
			// carries output from one turn back.
			_lastTurn = BattleManager.Instance.TurnCount;

			// Fire-and-forget; WaitingForReadyRoutine resends this every two seconds until the
			// match is ready.
			ClientManager.Instance.Client
				.At("/match/ready")
				.Body(body)
				.Post<BaseResponseWrapper>(delegate(ResponseError err, BaseResponseWrapper res) { });
		}

		public void SendOpponentLoadTimeout()
		{
		}

		// Sends the target index of the opponent PC
		public void SendTargetChange(int target)
		{
			// Target changes are not sent in async matches.
			if (_async) return;

			TargetMessage body = new TargetMessage();
			body.match_id = _matchID;
			body.target = target;

			ClientManager.Instance.Client
				.At("/match/target")
				.Body(body)
				.Post<BaseResponseWrapper>(delegate(ResponseError err, BaseResponseWrapper res) { });
		}

		/// <summary>
		/// Probes the opponent: shows the poor-connection throbber and starts a 15 second check. If
		/// the battle is still on the captured turn and a non-PC actor holds it, the opponent is
		/// timed out. A connectionVerified reply only clears _waitingForConnectionVerify; only a
		/// turn change avoids the timeout.
		/// </summary>
		private void SendCheckConnection()
		{
			_waitingForConnectionVerify = true;

			var body = new Dictionary<string, object>();
			body["match_id"] = _matchID;

			// Captured now so the delayed check can tell whether any turn went by in the 15
			// seconds.
			int turn = BattleManager.Instance.TurnCount;

			TogglePoorOpponentConnection(true);
			GameplayUtility.Delay(null, 15f, delegate
			{
				TogglePoorOpponentConnection(false);
				if (BattleManager.Instance == null) return;
				if (turn == BattleManager.Instance.TurnCount && ActorController.CurrentTurn != null && ActorController.CurrentTurn.IsPC() == false)
				{
					DoOpponentTimeout(null);
				}
			});

			ClientManager.Instance.Client
				.At("/match/checkConnection")
				.Body(body)
				.Post<BaseResponseWrapper>(delegate(ResponseError err, BaseResponseWrapper res) { });
		}

		/// <summary>
		/// Answers the opponent's checkConnection push.
		/// </summary>
		private void SendConnectionVerified()
		{
			var body = new Dictionary<string, object>();
			body["match_id"] = _matchID;

			ClientManager.Instance.Client
				.At("/match/connectionVerified")
				.Body(body)
				.Post<BaseResponseWrapper>(delegate(ResponseError err, BaseResponseWrapper res) { });
		}

		#endregion Requests

		#region Callbacks

		// Handles match found callback
		private void OnMatchFound(ResponseError err, MatchFoundResponse response)
		{
			// Any match result ends the matchmaking wait and the matchFound subscription first,
			// even if the response is then rejected below.
			StopWaitingForMatch();

			// A response without both player records is dropped and the stored callback is not
			// invoked.
			if (err != null || response == null || response.opponent == null || response.pc == null) return;

			//Prevents async sessions from being overwritten by websocket (button) calls
			//"_matchID != null" when we call /match/request after /match/request/async but before async TimeOut (_cb)
			// since _cb is null and we do not set any class elements
			if (_matchID != null) return;

			//Set isReady on async
			if (response.IsAsync == true || response.isTrainer == true) {
				_isReady = true;
			}

			// Player records are stored before InitMatch, which may localise the opponent's
			// nickname in place for trainer matches.
			OpponentInfo = response.opponent;
			PCInfo = response.pc;
			InitMatch(response.match_id, response.seed, response.IsAsync, response.isTrainer, response.opponent);

			// err is always null by this point, since any error returned earlier.
			if (_cb != null)
				_cb(response, err);
		}

		// Handles pvp action callback
		private void OnAction(ResponseError err, PVPAction response)
		{
			// Any action message counts as a sign of life from the opponent, even one for another
			// match, so the throbber and the disconnect flag are cleared first.
			TogglePoorOpponentConnection(false);

			_opponentDisconnected = false;

			if (response == null) return;
			if (string.IsNullOrEmpty(response.match_id)) return;
			if (response.match_id != _matchID) return;

			// Before the match is ready, actions are only queued; OnStartGame replays them.
			if (!_isReady) // queue up pvp actions until game is ready
			{
				_queuedActions.Enqueue(response);
				return;
			}

			// After a desync the opponent is run by local AI, so its server actions are ignored.
			if (_desync) return;

			if (BattleManager.Instance == null) return;
			if (ActorController.CurrentTurn == null) return;

			if (response.action_id == null) return;

			// ignore any ACT messages from the future (which would be impossible for opponent to send so fast, but whatever)
			if (response.TurnCount > BattleManager.Instance.TurnCount) return;
				
			// prevent any old PVP_ACTIONS from being loaded and causing turn sequence issues
			if (response.TurnCount < BattleManager.Instance.TurnCount)
				return;

			// A stunned action changes nothing here, a timed-out action runs the local timeout
			// without sending it back, and anything else stops the timer and replays the ability.
			switch (response.action_id)
			{
				case ACTION_STUNNED:
					break;
				case ACTION_TIMEDOUT:
					DoOpponentTimeout(response);
					break;
				default:
					StopTurnTimer();
					DoOpponentAbility(response);
					break;
			}
		}

		/// <summary>
		/// Re-seeds the RNG with the server's seed, unblocks input, marks the match ready, starts
		/// the turn timer if none is running and replays one queued action through OnAction, which
		/// now passes the ready check.
		/// </summary>
		private void OnStartGame(ResponseError err, StartGameMessage m)
		{
			if (m == null || string.IsNullOrEmpty(m.match_id) || m.match_id != _matchID) return;

			if (BattleManager.Instance == null) return;

			BattleManager.Instance.ToggleAbilityInputBlocker(false);

			RandomUtility.SetSeed(m.seed);

			_isReady = true;

			if (!_timerActive)
				StartTurnTimer();

			if (_queuedActions.Count > 0)
			{
				PVPAction act = _queuedActions.Dequeue();
				OnAction(null, act);
			}
		}

		private void OnPlayerEmote(ResponseError err, PlayerEmoteMessage m)
		{
			if (m == null || string.IsNullOrEmpty(m.match_id) || m.match_id != _matchID) return;

			if (_desync) return;

			if (BattleManager.Instance != null)
				BattleManager.Instance.OnEmoteReceived(m.id);
		}

		/// <summary>
		/// Ignored after a desync, since the opponent is then played by AI.
		/// </summary>
		private void OnOppLeft(ResponseError err, OppLeftMessage m)
		{
			if (m == null || string.IsNullOrEmpty(m.match_id) || m.match_id != _matchID) return;

			if (_desync) return;

			if (BattleManager.Instance != null)
				BattleManager.Instance.PVPOpponentQuit();
		}

		private void OnResync(ResponseError err, ResyncMessage m)
		{
			if (m == null || string.IsNullOrEmpty(m.match_id) || m.match_id != _matchID) return;
		}

		private void OnTarget(ResponseError err, TargetMessage m)
		{
			if (m == null || string.IsNullOrEmpty(m.match_id) || m.match_id != _matchID) return;

			// A target change is only applied while the enemy PC holds the turn.
			if (ActorController.CurrentTurn != null && ActorController.CurrentTurn.IsEnemyPC())
				BattleManager.Instance.SelectNewTarget(m.target);
		}

		private void OnDesync(ResponseError err, DesyncMessage m)
		{
			if (m == null || string.IsNullOrEmpty(m.match_id) || m.match_id != _matchID) return;

			// Ignored for other matches; FlagDesync switches the opponent to AI.
			FlagDesync();
		}

		// Handles reconnection data after a loading screen
		private void OnReconnect(ResponseError err, MatchReconnectMessage response)
		{
			// Stored players are split by nickname: any entry not matching the local user's
			// nickname becomes the opponent, and the match is started as neither async nor
			// training.
			if (response == null || string.IsNullOrEmpty(response.MatchId)) return;
			if (err != null) return;

			for (int i = 0; i < response.Players.Count; i++)
			{
				if (response.Players[i].Nickname != ClientManager.Instance.User.Nickname)
				{
					OpponentInfo = response.Players[i];
				}
				else
				{
					PCInfo = response.Players[i];
				}
			}

			InitMatch(response.MatchId, response.Seed, false, false, OpponentInfo);
		}

		/// <summary>
		/// On the opponent's return, input is blocked, the timer stopped and _isReady cleared; the
		/// wait routine shows a throbber for two seconds and then resends the ready message until
		/// the match is ready again.
		/// </summary>
		private void OnOppReconnect(ResponseError err, OppReconnectMessage response)
		{
			if (response == null || string.IsNullOrEmpty(response.match_id) || response.match_id != _matchID) return;
			if (BattleManager.Instance == null) return;

			BattleManager.Instance.ToggleAbilityInputBlocker(true);

			_opponentDisconnected = false;

			StopTurnTimer();

			_isReady = false;

			OpponentReconnectWait();
		}

		private void OnOppDisconnect(ResponseError err, OppDisconnectMessage response)
		{
			if (response == null || string.IsNullOrEmpty(response.match_id) || response.match_id != _matchID) return;

			// The opponent-left throbber is shown once per disconnect, not for each repeated
			// message.
			if (!_opponentDisconnected)
			{
				_opponentDisconnected = true;
				OpponentLeftWait();
			}

			TogglePoorOpponentConnection(false);

			// If it is not the local PC's turn when the opponent drops, that turn times out at
			// once.
			if (ActorController.CurrentTurn != null && ActorController.CurrentTurn.IsPC() == false)
			{
				DoOpponentTimeout(null);
			}
		}

		private void OnCheckConnection(ResponseError err, CheckConnectionMessage response)
		{
			if (response == null || string.IsNullOrEmpty(response.match_id) || response.match_id != _matchID) return;

			SendConnectionVerified();
		}

		private void OnConnectionVerified(ResponseError err, ConnectionVerifiedMessage response)
		{
			if (response == null || string.IsNullOrEmpty(response.match_id) || response.match_id != _matchID) return;

			_waitingForConnectionVerify = false;
		}

		/// <summary>
		/// Runs when the turn delay ends: it stops the timer and, if the watched actor still holds
		/// the turn, shows the countdown popup. remainder is passed on to StartTimer; OnMaximize
		/// passes the seconds by which the delay was overrun.
		/// </summary>
		private void OnTimeoutDelayFinished(float remainder = 0f)
		{
			StopTurnTimer();

			if (_timeoutFocus == null || _timeoutFocus != ActorController.CurrentTurn || BattleManager.Instance == null)
				return;

			// The popup is loaded and parented to the overlay layer only once; later calls just
			// reactivate it.
			if (_timeoutPopup == null)
			{
				var prefab = UI.UIManager.LoadPrefab("UI/17.0_DailyPvp/PvPTimeCallout", true, true, AssetManager.AssetStorage.TEMPORARY);
				if (prefab != null)
				{
					BELNEZA.Keystone.UI.WindowsManager.Instance.AddToCanvas(prefab, BELNEZA.Keystone.UI.UILayer.OVERLAY);
					_timeoutPopup = prefab.GetComponent<PVPTimeoutController>();
				}
			}
			else
			{
				_timeoutPopup.gameObject.SetActive(true);
			}

			if (_timeoutPopup != null)
			{
				_timeoutPopup.StartTimer(remainder, delegate()
				{
					OnCountdownFinished();
				});
			}
		}

		private void OnCountdownFinished()
		{
			// Acts only while the watched actor still holds the turn and is idle; the focus is
			// then cleared so this runs once per timer.
			if (_timeoutFocus == null || _timeoutFocus != ActorController.CurrentTurn || _timeoutFocus.ActorState != ActorController.ActorStates.IDLE)
				return;

			ActorController timeoutFocus = _timeoutFocus;
			_timeoutFocus = null;

			// A local PC simply times out. For the opponent, a known disconnect times out at once,
			// otherwise a connection check is sent and the 15 second check decides.
			if (timeoutFocus.IsPC())
			{
				timeoutFocus.TurnTimedOut();
			}
			else
			{
				// check to see if the opp has left the scene first
				if (_opponentDisconnected)
				{
					DoOpponentTimeout(null);
					// opp still in room, check his connection
				}
				else
				{
					SendCheckConnection();
				}
			}
		}

		#endregion Callbacks

		#region Public

		// Waits for a match to be found
		public void WaitForMatch(int timeoutSeconds, Action timeoutCallback, Action<MatchFoundResponse, ResponseError> matchFoundCallback = null)
		{
			// Resets the ready and trainer flags. A supplied callback replaces _cb and clears
			// _matchID; without one, the existing callback and match id are kept.
			_isReady = false;

			_isTrainerMatch = false;

			if (matchFoundCallback != null)
			{
				_cb = matchFoundCallback;
				_matchID = null;
			}

			ClientManager.Instance.Client.On<MatchFoundResponse>(MATCH_FOUND_MESSAGE, OnMatchFound);

			// The timeout is given in milliseconds (5 seconds becomes 5000). Its callback is
			// queued through MainThreadManager and calls timeoutCallback only if no match id has
			// been set by then.
			_matchRequestTimer = EasyTimer.SetTimeout(delegate()
				{
					MainThreadManager.Instance.QueueEvent(delegate()
                    {
                        if (_matchID == null)
                            timeoutCallback();
                    });
				},
				timeoutSeconds * 1000);
		}

		// Cancels waiting for a match
		public void StopWaitingForMatch()
		{
			// The timer is disposed and cleared, so calling this again is harmless.
			if (_matchRequestTimer != null)
			{
				_matchRequestTimer.Dispose();
				_matchRequestTimer = null;
			}

			ClientManager.Instance.Client.Off(MATCH_FOUND_MESSAGE);
		}

		/// <summary>
		/// Clears _timerActive and stops the delay coroutine. The popup's countdown is stopped, and
		/// the popup is destroyed if the battle is gone, otherwise hidden.
		/// </summary>
		public void StopTurnTimer()
		{
			_timerActive = false;

			if (_turnTimerRoutine != null && BattleManager.Instance != null) BattleManager.Instance.StopCoroutine(_turnTimerRoutine);

			if (_timeoutPopup != null)
			{
				_timeoutPopup.StopTimer();
				if (BattleManager.Instance == null)
				{
					GameObject.Destroy(_timeoutPopup.gameObject);
				}
				else
				{
					_timeoutPopup.gameObject.SetActive(false);
				}
			}
		}

		// starts a timer for the player to do an action (or not)
		public void StartTurnTimer()
		{
			// Restarts the timer for whichever actor holds the turn now; nothing starts when no
			// actor has the turn.
			if (BattleManager.Instance == null) return;

			StopTurnTimer();

			_timeoutFocus = ActorController.CurrentTurn;

			// When the opponent has disconnected and the enemy PC holds the turn, the delay is
			// skipped and the countdown shown at once.
			if (_opponentDisconnected && _timeoutFocus != null && _timeoutFocus.IsEnemyPC())
			{
				OnTimeoutDelayFinished();
				return;
			}

			if (_timeoutFocus == null) return;

			_timerActive = true;
			_timerStartTime = DateTime.Now;

			// The player's turn waits 10 seconds and the opponent's 11, stored so OnMaximize can
			// compute what is left.
			_currentWaitTime = GetWaitForPlayerFloat(ActorController.CurrentTurn.IsPC(), true);
			_turnTimerRoutine = GameplayUtility.Delay(BattleManager.Instance, _currentWaitTime, delegate()
			{
				OnTimeoutDelayFinished();
			});
		}

		public void OnMaximize()
		{
			if (!_timerActive) return;
			if (!_minimized) return;

			_minimized = false;

			// Resumes the timer stopped by OnMinimize. For a 10 second wait: back after 4 seconds
			// leaves 6, so a 6 second delay starts; after 12 seconds remainder is -2, so the
			// countdown shows with 2 passed in; after 17 seconds remainder is -7, at least 5 over,
			// so a connection check is sent.
			float remainder = _currentWaitTime - (float)DateTime.Now.Subtract(_timerStartTime).TotalSeconds;

			if (remainder > 0f)
			{
				_turnTimerRoutine = GameplayUtility.Delay(BattleManager.Instance, remainder, delegate()
				{
					OnTimeoutDelayFinished();
				});
			}
			else if (Mathf.Abs(remainder) >= 5f)
			{
				// late enough that a player disconnect happened

				if (_timeoutFocus == null || _timeoutFocus != ActorController.CurrentTurn || _timeoutFocus.ActorState != ActorController.ActorStates.IDLE)
					return;
				
				// Clearing the focus stops OnCountdownFinished from acting on this turn as well.
				_timeoutFocus = null;
				SendCheckConnection();
			}
			else
			{
				OnTimeoutDelayFinished(Mathf.Abs(remainder));
			}
		}

		/// <summary>
		/// Only the coroutine is stopped; _timerActive and the start time stay set so OnMaximize
		/// can resume from the elapsed wall-clock time.
		/// </summary>
		public void OnMinimize()
		{
			if (!_timerActive) return;
			if (_minimized) return;

			_minimized = true;

			if (_turnTimerRoutine != null) BattleManager.Instance.StopCoroutine(_turnTimerRoutine);

			_turnTimerRoutine = null;
		}

		public Coroutine OpponentReconnectWait()
		{
			// Runs the opponent-entered throbber and then the ready wait, one after the other, on
			// the GameplayUtility proxy behaviour.
			return GameplayUtility.GameplayUtilProxyMonobehaviiour.StartCoroutine(OpponentReconnectWaitRoutine());
		}

		/// <summary>
		/// Guards WaitingForReadyRoutine against running twice at once; InitMatch resets it.
		/// </summary>
		private bool _waitingOnReady = false;

		public IEnumerator OpponentReconnectWaitRoutine()
		{
			yield return OpponentEnteredWait();
			yield return WaitingForReady();
		}

		public Coroutine OpponentEnteredWait()
		{
			return GameplayUtility.GameplayUtilProxyMonobehaviiour.StartCoroutine(OpponentEnteredWaitRoutine());
		}

		public IEnumerator OpponentEnteredWaitRoutine()
		{
			BELNEZA.Keystone.UI.WindowsManager.ShowThrobber("pvp_opp_entered_throbber", false);
			// The loop body runs once: the throbber stays up for the two second wait and is then
			// hidden.
			while (true)
			{
				yield return _pvpOppEnterWait;
				break;
			}
			BELNEZA.Keystone.UI.WindowsManager.HideThrobber("pvp_opp_entered_throbber", false);
		}


		public Coroutine OpponentLeftWait()
		{
			return GameplayUtility.GameplayUtilProxyMonobehaviiour.StartCoroutine(OpponentLeftWaitRoutine());
		}

		public IEnumerator OpponentLeftWaitRoutine()
		{
			BELNEZA.Keystone.UI.WindowsManager.ShowThrobber("pvp_opp_left_throbber", false);
			// Same pattern as the entered wait: the throbber is shown for two seconds and then
			// hidden.
			while (true)
			{
				yield return _pvpOppLeftWait;
				break;
			}
			BELNEZA.Keystone.UI.WindowsManager.HideThrobber("pvp_opp_left_throbber", false);
		}

		public Coroutine WaitingForReady(Action callback = null)
		{
			return GameplayUtility.GameplayUtilProxyMonobehaviiour.StartCoroutine(WaitingForReadyRoutine(callback));
		}

		public IEnumerator WaitingForReadyRoutine(Action callback = null)
		{
			// A second call while one routine is waiting ends at once, so its callback is never
			// invoked.
			if (_waitingOnReady) yield break;

			_waitingOnReady = true;

			BELNEZA.Keystone.UI.WindowsManager.ShowThrobber("pvp_waiting_throbber", false);

			int failsafe = 0;

			BattleManager.Instance.ToggleAbilityInputBlocker(true);

			// Resends the ready message every two seconds, up to 20 times (about 40 seconds),
			// stopping early on ready, forfeit or a reset of _waitingOnReady; async and training
			// matches skip the loop.
			while (ClientManager.Instance.PVPService.IsReady == false && _forfeit == false && _waitingOnReady && failsafe < 20 && _async != true && _isTrainerMatch != true)
			{
				yield return _pvpReadyWait;

				if (_forfeit || !_waitingOnReady)
					break;

				ClientManager.Instance.PVPService.SendMatchReady();
				failsafe++;
			}

			// After 20 unanswered attempts the match is marked ready anyway and the turn timer is
			// started if none is running.
			if (failsafe >= 20)
			{
				_isReady = true;

				if (!_timerActive) StartTurnTimer();
			}

			// Input is unblocked and the throbber hidden on every exit path, forfeit included.
			BattleManager.Instance.ToggleAbilityInputBlocker(false);

			BELNEZA.Keystone.UI.WindowsManager.HideThrobber("pvp_waiting_throbber", false);

			_waitingOnReady = false;

			// avoid null turn prediction edge case (rare but happens)
			if (ActorController.CurrentTurn == null && BattleManager.Instance != null)
				BattleManager.Instance.StartTurn();

			if (callback != null)
				callback();
		}

		#endregion Public

		#region Private

		/// <summary>
		/// Returns two entries, one per PVP slot: slot i is the local player when PVPSlot equals i,
		/// so with PVPSlot 1 the list is opponent then player. Each entry holds up to four equipped
		/// ability ids plus the next ability to equip.
		/// </summary>
		private List<EquippedAbilityData> GetEquippedAbilitySet()
		{
			var equip = new List<EquippedAbilityData>();

			for (int i = 0; i < 2; i++)
			{
				string owner = (BattleManager.Instance.PVPSlot == i) ? "player" : "opponent";
				ActorController actor = BattleManager.Instance.Factory.GetActorByOwnerAndPosition(owner, 0);

				var set = new EquippedAbilityData();

				// sometimes we can try to generate the set too early, do a bounds check
				for (int j = 0; j < 4; j++)
				{
					if (j >= actor.EquippedAbilities.Count || actor.EquippedAbilities[j] == null)
						continue;

					set.AbilityIDs.Add(actor.EquippedAbilities[j].AbilityBase.Id);
				}

				if (actor.NextAbilityToEquip != null)
				{
					set.AbilityIDs.Add(actor.NextAbilityToEquip.AbilityBase.Id);
				}

				equip.Add(set);
			}

			return equip;
		}

		private void DoOpponentAbility(PVPAction action)
		{
			if (BattleManager.Instance == null) return;

			// The timer is stopped here as well, since this is also reached from OnAction's
			// default case.
			StopTurnTimer();

			BattleManager.Instance.DoPVPAbility(action);
		}

		/// <summary>
		/// With no action, the timeout was detected locally, so a timed-out action for the current
		/// actor is sent to the server first; with an action from the server nothing is sent back.
		/// Either way the timer stops and the current actor's turn times out.
		/// </summary>
		private void DoOpponentTimeout(PVPAction action)
		{
			if (BattleManager.Instance == null) return;

			if (action == null)
			{
				SendAction(ACTION_TIMEDOUT, (int)ActorController.CurrentTurn.UniqueGameID, (int)ActorController.CurrentTurn.UniqueGameID);
			}

			StopTurnTimer();

			_turnTimedOut = BattleManager.Instance.TurnCount;
			ActorController.CurrentTurn.TurnTimedOut();
		}

		private void TogglePoorOpponentConnection(bool enabled)
		{
			// Only a change of state is acted on; in async matches the flag is still recorded but
			// no throbber is shown.
			if (enabled == _waitingForConnection)
				return;

			_waitingForConnection = enabled;

			if (_async)
				return;

			if (enabled)
			{
				BELNEZA.Keystone.UI.WindowsManager.ShowThrobber("server_throbber", false);
			}
			else
			{
				BELNEZA.Keystone.UI.WindowsManager.HideThrobber("server_throbber", false);
			}
		}

		/// <summary>
		/// Shared entry point for every match start: stores the match id and async flag, seeds the
		/// RNG and resets all per-match flags before any in-match push handler is subscribed.
		/// </summary>
		private void InitMatch(string matchId, int seed, bool isAsync, bool isTrainer, PlayerInfo opponent)
		{
			// init match and seed
			_matchID = matchId;
			RandomUtility.SetSeed(seed);
			_async = isAsync;

			// set initial values
			_lastTurn = -1;
			_turnTimedOut = -1;
			_desync = false;
			_forfeit = false;
			_waitingForConnection = false;
			_waitingForConnectionVerify = false;
			_opponentDisconnected = false;
			_waitingOnReady = false;

			_isTrainerMatch = isTrainer;
			if (_isTrainerMatch)
			{
				// For trainer matches the opponent nickname is treated as a localisation key and
				// replaced in place on the stored PlayerInfo.
				opponent.Nickname = LocalizationManager.Instance.Localize(opponent.Nickname);
			}

			// clear delegates		
			ClientManager.Instance.Client.Off(MATCH_FOUND_MESSAGE);

			// subscribe to actions
			ClientManager.Instance.Client.On<PVPAction>(PVP_ACTION_MESSAGE, OnAction);
			ClientManager.Instance.Client.On<PlayerEmoteMessage>(EMOTE_MESSAGE, OnPlayerEmote);
			ClientManager.Instance.Client.On<OppLeftMessage>(OPP_QUIT_MESSAGE, OnOppLeft);
			ClientManager.Instance.Client.On<ResyncMessage>(RESYNC_MESSAGE, OnResync);
			ClientManager.Instance.Client.On<StartGameMessage>(START_GAME, OnStartGame);
			ClientManager.Instance.Client.On<TargetMessage>(TARGET_CHANGED, OnTarget);
			ClientManager.Instance.Client.On<OppReconnectMessage>(OPP_RECONNECTED_MESSAGE, OnOppReconnect);
			ClientManager.Instance.Client.On<OppDisconnectMessage>(OPP_DISCONNECTED_MESSAGE, OnOppDisconnect);
			ClientManager.Instance.Client.On<CheckConnectionMessage>(CHECK_CONNECTION_MESSAGE, OnCheckConnection);
			ClientManager.Instance.Client.On<ConnectionVerifiedMessage>(CONNECTION_VERIFIED_MESSAGE, OnConnectionVerified);
			ClientManager.Instance.Client.On<DesyncMessage>(DESYNC_MESSAGE, OnDesync);
		}

		/// <summary>
		/// Returns the cached yield instruction with the same length that GetWaitForPlayerFloat
		/// would return for the same arguments.
		/// </summary>
		private WaitForSeconds GetWaitForPlayer(bool isPlayer, bool longTime)
		{
			if (isPlayer)
			{
				return (longTime) ? _longWait : _shortWait;
			}
			else
			{
				// window is longer than player
				return (longTime) ? _oppLongWait : _oppShortWait;
			}
		}

		private float GetWaitForPlayerFloat(bool isPlayer, bool longTime)
		{
			if (isPlayer)
			{
				return (longTime) ? LONG_TIMEOUT : SHORT_TIMEOUT;
			}
			else
			{
				// window is longer than player
				return (longTime) ? OPP_LONG_TIMEOUT : OPP_SHORT_TIMEOUT;
			}
		}

		private void FlagDesync()
		{
			// The opponent at slot 0 is handed to AI only on the first desync; after that the flag
			// blocks further server actions and emotes.
			if (_desync == false && BattleManager.Instance != null)
				BattleManager.Instance.SetAI("opponent", 0, true);

			_desync = true;
		}

		#endregion Private
	}
}
