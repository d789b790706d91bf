/*
 * Runs a tutorial as an ordered list of step records loaded by sequence id, with _currentStep as
 * the index of the active step. InitStep decides what each step waits for: an actor or battle
 * event, a named game event, a registered UI component or the player's turn. When that wait clears
 * through OnBattleManagerEvent, a game event callback or RegisterComponent, CheckSteps calls
 * StartStep, which shows any dialogue and the component's instruction. Taps or OnComponentAction
 * call AdvanceStep, which moves to the next step or saves the sequence as complete and may chain
 * into the next available one. A single lazily created instance holds all of this state until
 * Destroy resets it.
 */
using Facebook.Unity;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.Telemetry;
using BELNEZA.FTE.UI;
using UI;
using UnityEngine;

namespace BELNEZA.FTE
{
    public class FtueManager : IBattleManagerListener
    {
        /// <summary>
        /// Destroy sets this back to null, so the next access to Instance builds a fresh manager
        /// with empty state.
        /// </summary>
        private static FtueManager _instance;

        public static FtueManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FtueManager();
                }

                return _instance;
            }
        }

        // data members
        private System.Collections.Generic.Dictionary<string, FtueComponent> _componentDict = new System.Collections.Generic.Dictionary<string, FtueComponent>();
        /// <summary>
        /// Steps of the running sequence. When this is null or empty, no tutorial is running
        /// (InTutorial reads false).
        /// </summary>
        private System.Collections.Generic.List<Client.Gamedata.FTEData> _ftueSteps;
        private int _currentStep = 0;
        /// <summary>
        /// Actor event the current step waits for, with NONE meaning no wait. OnBattleManagerEvent
        /// resets it to NONE on a match and then calls CheckSteps.
        /// </summary>
        private ActorController.ActorEvents _eventTrigger = ActorController.ActorEvents.NONE;
        /// <summary>
        /// Id of the component that CheckSteps found missing. RegisterComponent resumes the step
        /// when a component with exactly this id registers.
        /// </summary>
        private string _waitForComponent = string.Empty;
        /// <summary>
        /// When set, a tap on the dialogue runs this callback instead of advancing the step.
        /// </summary>
        private System.Action _touchCallback = null;
        private FTEDialogController _dialogController = null;

        /// <summary>
        /// Battle event the current step waits for, with NONE meaning no wait. While it or
        /// _eventTrigger is set, CheckSteps starts nothing.
        /// </summary>
        private BattleManager.BattleManagerEvents _battleEventTrigger = BattleManager.BattleManagerEvents.NONE;

        /// <summary>
        /// Copied from the step's WaitForPlayerTurnReady in InitStep. While it is true, CheckSteps
        /// only removes the dialogue and returns, until a PLAYER_TURN_READY actor event clears it.
        /// </summary>
        private bool _waitForTurnReady = false;

        /// <summary>
        /// Sequence id from the last GetNextAvailableFTE call that found candidates. AdvanceStep
        /// uses it to look for the next sequence after a ContinueSequence step.
        /// </summary>
        private string _currentFTESequence;

        /// <summary>
        /// The event id and listener are kept together so ClearGameEventListener can unregister a
        /// listener that never fired.
        /// </summary>
        private string _gameEventId;
        private System.Action _gameEventListener;

        private System.Collections.Generic.List<Client.Gamedata.CampaignData> _quests;
        /// <summary>
        /// LoadNextFTEBattle leaves this at the first incomplete quest, and LoadBattle reads this
        /// field rather than taking a parameter.
        /// </summary>
        private Client.Gamedata.CampaignData _campaignData;

        // public methods
        public bool InTutorial
        {
            get
            {
                // The current index must be valid. For example, with 3 steps, index 2 gives 3 >= 3
                // (true) and index 3 gives false.
                if (_ftueSteps != null && _ftueSteps.Count >= _currentStep + 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool ShowPopups
        {
            get
            {
                // During a tutorial, the current step's AllowPopup decides. Outside one, popups
                // are always allowed.
                return InTutorial ? _ftueSteps[_currentStep].AllowPopup : true;
            }
        }

        public string CurrentFunnelId
        {
            get
            {
                // Built from the first step's ID and the 1-based step number, so index 2 of a
                // sequence whose first ID is "a" gives "a_3".
                return (_ftueSteps != null && _ftueSteps.Count > 0) ? _ftueSteps[0].ID + "_" + (_currentStep + 1) : string.Empty;
            }
        }

        /// <summary>
        /// Returns the ID of the first available sequence for id that is not completed, has at
        /// least one completed prerequisite when any are listed, and meets its contextual
        /// conditions when isContextual is true. Otherwise it returns null. Callers should note
        /// that it may also discard the running steps.
        /// </summary>
        public string GetNextAvailableFTE(string id = "fte", bool isContextual = false)
        {
            // The running steps are dropped unless the current step is in range and its event_id
            // contains "ON_LOAD".
            if ((_ftueSteps != null) && !(_currentStep < _ftueSteps.Count && _ftueSteps[_currentStep].event_id != null && _ftueSteps[_currentStep].event_id.Contains("ON_LOAD")))
            {
                _ftueSteps.Clear();
                _ftueSteps = null;
                _currentStep = 0;
            }
            System.Collections.Generic.List<Client.Gamedata.FTEData> availFTE = Client.GamedataManager.Instance.Gamedata.FTE.GetAvailableFTE(id, isContextual);
            System.Collections.Generic.List<string> completedFTE = SettingsManager.Instance.GetCompletedFteIds();
            if (availFTE.Count == 0)
            {
                return null;
            }
            else
            {
                // This is recorded even when every candidate is filtered out below and null is
                // returned.
                _currentFTESequence = id;
                foreach (Client.Gamedata.FTEData ftue in availFTE)
                {
                    if (completedFTE != null)
                    {
                        if (completedFTE.Contains(ftue.ID))
                        {
                            continue;
                        }
                    }

                    // One completed prerequisite is enough. When the completed list is null,
                    // prerequisites are not checked at all.
                    if (ftue.Prereq_IDS != null && ftue.Prereq_IDS.Count > 0 && completedFTE != null)
                    {
                        bool foundPrereq = false;
                        foreach (string prereq in ftue.Prereq_IDS)
                        {
                            if (completedFTE.Contains(prereq))
                            {
                                foundPrereq = true;
                                break;
                            }
                        }

                        if (!foundPrereq)
                        {
                            continue;
                        }
                    }

                    if (isContextual)
                    {
                        if (!ftue.ContextualConditionsMet())
                        {
                            continue;
                        }
                    }

                    return ftue.ID;
                }

                return null;
            }
        }

        public bool IsFTEComplete(string id)
        {
            System.Collections.Generic.List<string> completedFTE = SettingsManager.Instance.GetCompletedFteIds();
            return completedFTE != null && completedFTE.Contains(id);
        }

        /// <summary>
        /// Loads chapter 0, difficulty 1, and launches the first quest whose node is not completed,
        /// playing its intro dialogue first if it has one. When every quest is complete, it marks
        /// the per-battle tutorial checkpoints and switches to main mode. A request error ends the
        /// call silently.
        /// </summary>
        public void LoadNextFTEBattle(bool loggingIn = false)
        {
            CampaignManager.Instance.GetNodesForChapterAndDifficulty(0, 1, (Client.ResponseError err, BELNEZA.Client.Model.Campaign campaign) =>
            {
                if(err != null)
                {
                    return;
                }
                _quests = Client.GamedataManager.Instance.Gamedata.Campaign.FilterByCampaign(campaign);
                for (int i = 0; i < _quests.Count; i++)
                {
                    // This is assigned before the checks because LoadBattle, passed as a callback
                    // below, reads _campaignData.
                    _campaignData = _quests[i];
                    if (_campaignData == null)
                    {
                        continue;
                    }
                    bool campaignComplete = campaign.FindNode(_campaignData.Node).IsCompleted();
                    if (campaignComplete)
                    {
                        continue;
                    }
                    else
                    {
                        CharacterManager.Instance.SelectCharacterById(_campaignData.GetBattle().RecommendedCharacter);
                        //actually launch the campaign
                        if (_campaignData.DialogIntro != null)
                        {
 
                            LoadBattleDialogue(_campaignData, _campaignData.DialogIntro, LoadBattle);

                        }
                        else
                        {
                            LoadBattle();
                        }
                        return;
                    }
                }

                for (int i = 1; i <= _quests.Count; i++)
                {
                    // The 0 is appended as text, so i = 1 gives "fte_battle_01" and i = 12 gives
                    // "fte_battle_012".
                    string fteId = "fte_battle_"+0+i;
                    // As a side effect, this can clear _ftueSteps and reset _currentStep.
                    string res = GetNextAvailableFTE(fteId);
                    if (!string.IsNullOrEmpty(res))
                    {  
                        SettingsManager.Instance.CompleteFTECheckpoint(res);
                    }
                    
                }

                MainMode.Config config = new MainMode.Config();
                if (loggingIn)
                {
                    config.LoggingIn = true;
                }
                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, config);                             
            });
        }
        /// <summary>
        /// Fades to the loading view, loads the main menu scene and fades back in, then plays the
        /// dialogue sequence. When the dialogue ends, it fades out again, hides the dialogs and
        /// runs onComplete, so onComplete starts while the loading view is showing.
        /// </summary>
        public void LoadBattleDialogue(Client.Gamedata.CampaignData campaignData, string dialogId, System.Action onComplete = null)
        {
            WindowsManager.Instance.FadeOutToLoadingView(() =>
            {
                AssetManager.Instance.LoadScene("MainMenu_Bundle/MainMenu", () =>
                {
                    WindowsManager.Instance.FadeInFromLoadingView();

                    var chapter = CampaignManager.Instance.CurrentChapter;
                    var node = chapter.FindNode(campaignData.Node);
                    var dialogs = Client.GamedataManager.Instance.Gamedata.Dialogue
                        .GetDialogueSequence(dialogId);
                    
                    Dialogs.DialogManager.Instance.ShowDialogs(dialogs, () =>
                    {
                        WindowsManager.Instance.FadeOutToLoadingView(() =>
                        {                      
                            Dialogs.DialogManager.Instance.ManualHideDialogs();
                            if (onComplete != null)
                            {
                                onComplete();
                            }
                        });
                    }, true);
                });
            });
        }
        public void StartFTE(string id)
        {
            // The previous sequence's game event listener and both event triggers are cleared
            // before new steps load, so a wait left over from it cannot resume the new sequence.
            ClearGameEventListener();
            if (_battleEventTrigger != BattleManager.BattleManagerEvents.NONE)
            {
                _battleEventTrigger = BattleManager.BattleManagerEvents.NONE;
            }

            if (_eventTrigger != ActorController.ActorEvents.NONE)
            {
                _eventTrigger = ActorController.ActorEvents.NONE;
            }
            _ftueSteps = Client.GamedataManager.Instance.Gamedata.FTE.GetFTESequence(id);

            // When the sequence is missing or empty, the call returns without registering for
            // battle events, and _currentStep keeps its old value.
            if (_ftueSteps == null || _ftueSteps.Count == 0)
            {
                return;
            }

            _currentStep = 0;
            if (BattleManager.Instance != null)
            {
                 // Registration happens only when a battle manager exists, so sequences started
                 // outside battle never see actor or battle events.
                 BattleManager.Instance.RegisterBattleEventHandler(this);
            }
            InitStep();
        }

        /// <summary>
        /// Drops steps, callbacks, components and the dialogue object, turns off tutorial input
        /// mode, and releases the singleton.
        /// </summary>
        public void Destroy()
        {
            if (_ftueSteps != null)
            {
                _ftueSteps.Clear();
            }
            _touchCallback = null;
            ClearGameEventListener();
            if (_componentDict != null)
            {
                _componentDict.Clear();
            }
            if (_dialogController != null && _dialogController.gameObject != null)
            {
                GameObject.Destroy(_dialogController.gameObject);
            }
            if (WindowsManager.Instance != null)
            {
                WindowsManager.Instance.TriggerTutorial(false);
            }
            _instance = null;
        }

        //called when an FTUE component is active
        public void RegisterComponent(string id, FtueComponent component)
        {
            // Duplicate ids get the first free numeric suffix. If "btn" is taken, the new
            // component becomes "btn_1", or "btn_2" if that is taken too. Its Id is rewritten to
            // match.
            if (_componentDict.ContainsKey(id))
            {
                int stepNum = 0;
                string newId;
                do
                {
                    stepNum++;
                    newId = id + "_" + stepNum;
                }
                while (_componentDict.ContainsKey(newId));

                component.Id = newId;
                id = newId;
            }
            _componentDict.Add(id, component);
            // This resumes the step only when the id CheckSteps is waiting for is the one just
            // registered, after any renaming above.
            if (!string.IsNullOrEmpty(_waitForComponent) &&
                _waitForComponent.Equals(id))
            {
                _waitForComponent = string.Empty;
                CheckSteps();
            }
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        public void UnregisterComponent(string id)
        {
            if (!_componentDict.ContainsKey(id))
            {
                return;
            }
            _componentDict.Remove(id);
        }

        /// <summary>
        /// Replaces any callback already set.
        /// </summary>
        public void RegisterScreenAction(System.Action onTouched)
        {
            _touchCallback = onTouched;
        }

        public void UnregisterScreenAction(System.Action onTouched = null)
        {
            // With an argument, only that callback is cleared; without one, whatever callback is
            // set gets cleared.
            if (onTouched == null || onTouched == _touchCallback)
            {
                _touchCallback = null;
            }
        }

        /// <summary>
        /// Replaces the step list without resetting _currentStep or the event triggers, then tries
        /// to start the current step.
        /// </summary>
        public void DisplayFtueSteps(System.Collections.Generic.List<Client.Gamedata.FTEData> steps)
        {
            _ftueSteps = steps;
            CheckSteps();
        }

        /// <summary>
        /// Expects an active sequence, because it indexes _ftueSteps[_currentStep]. The step
        /// advances only when the current step lists this component id.
        /// </summary>
        public void OnComponentAction(string id)
        {             
            if (_ftueSteps[_currentStep] != null && _ftueSteps[_currentStep].ComponentIDs.Count > 0 && _ftueSteps[_currentStep].ComponentIDs.Contains(id))
            {
                AdvanceStep();
            }
        }

        // the purpose of this function is to make sure the FTE gets completed, used for when an FTE step is skipped
        public void ForceEndFTE()
        {
            // This only moves the index to the last step. Completion happens at the next
            // AdvanceStep, which then takes the last-step path.
            if(_ftueSteps != null && _ftueSteps.Count > 0)
            {
                _currentStep = _ftueSteps.Count - 1;
            }
        }

        void IBattleManagerListener.OnBattleManagerEvent(BattleManager.BattleManagerEventArgs args)
        {
            if (args.BattleManagerEventCategory == BattleManager.BattleManagerEventCategories.ACTOR)
            {
                // Turn readiness is released only when no actor or battle event is pending. The
                // return keeps the same event from also being matched against _eventTrigger.
                if (_waitForTurnReady && _eventTrigger == ActorController.ActorEvents.NONE && _battleEventTrigger == BattleManager.BattleManagerEvents.NONE && args.ActorEvent == ActorController.ActorEvents.PLAYER_TURN_READY)
                {
                    _waitForTurnReady = false;
                    CheckSteps();
                    return;
                }
                if (_eventTrigger != ActorController.ActorEvents.NONE && args.ActorEvent.Equals(_eventTrigger))
                {
                    _eventTrigger = ActorController.ActorEvents.NONE;
                    CheckSteps();
                }
            }
            else if (args.BattleManagerEventCategory == BattleManager.BattleManagerEventCategories.BATTLE)
            {
                if (_battleEventTrigger != BattleManager.BattleManagerEvents.NONE && args.BattleManagerEvent.Equals(_battleEventTrigger))
                {
                    _battleEventTrigger = BattleManager.BattleManagerEvents.NONE;
                    CheckSteps();
                }
            }
        }

        // private methods
        private void LoadBattle()
        {
            // Fades to the loading view, shows the quest's loading tip, starts the campaign on the
            // server side, and on success switches to battle mode with the quest's scene and enemy
            // waves.
            WindowsManager.Instance.FadeOutToLoadingView(() =>
            {
                WindowsManager.Instance.SetLoadingText(_campaignData.LoadingTip);

                CampaignManager.Instance.StartCampaign(_campaignData, (err, drops) =>
                {
                    if (err == null)
                    {                        
                        BattleMode.ModeData modeData = new BattleMode.ModeData
                        {
                            LevelID = _campaignData.GetBattle().SceneID,
                            SelectedCampaign = _campaignData,
                            Waves = BattleMode.ConstructWaves(_campaignData.GetBattle().Enemies)
                        };
                        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BattleMode, modeData, null, true);                        
                    }
                });
            });
        }

        private void InitStep()
        {
            // Past the end there is nothing to set up. AdvanceStep and CompleteSequence handle the
            // end instead.
            if (_ftueSteps == null || _ftueSteps.Count < _currentStep + 1)
            {
                return;
            }

            Client.Gamedata.FTEData step = _ftueSteps[_currentStep];
            if (step == null)
            {
                _waitForTurnReady = false;
                return;
            }
            _waitForTurnReady = step.WaitForPlayerTurnReady;
            // Substrings are checked in order and the first match wins. An event_id containing
            // both "BATTLE_FIGHT" and "SPECIAL_FILLED" maps to SPECIAL_MAX.
            if (!string.IsNullOrEmpty(step.event_id))
            {
                if (step.event_id.Contains("SPECIAL_FILLED"))
                {
                    _eventTrigger = ActorController.ActorEvents.SPECIAL_MAX;
                }
                else if (step.event_id.Contains("BATTLE_FIGHT"))
                {
                    _battleEventTrigger = BattleManager.BattleManagerEvents.FIGHT;
                }
                else if (step.event_id.Contains("ENEMY_TURN_READY"))
                {
                    _eventTrigger = ActorController.ActorEvents.ENEMY_TURN_READY;
                }
                else if (step.event_id.Contains("PLAYER_SHOWREVIVE"))
                {
                    _battleEventTrigger = BattleManager.BattleManagerEvents.SHOW_REVIVE;
                }
                else
                {
                    // Any other event_id is treated as a named game event.
                    string eventId = step.event_id;
                    System.Action onEvent = null;
                    // The listener is declared as null first so the lambda can refer to itself and
                    // unregister on its first call, which makes it fire only once.
                    onEvent = () =>
                    {
                        BELNEZA.Events.GameEventsManager.Instance.UnregisterListener(eventId, onEvent);
                        _gameEventListener = null;
                        CheckSteps();
                    };

                    BELNEZA.Events.GameEventsManager.Instance.RegisterListener(step.event_id, onEvent);
                    _gameEventId = eventId;
                    _gameEventListener = onEvent;
                }
                // While waiting for an event, tutorial input blocking is turned off and any
                // dialogue from the previous step is removed.
                WindowsManager.Instance.TriggerTutorial(false);
                if (_dialogController != null)
                {
                    _dialogController.RemoveDialogue();
                }
            }
            else if (step.ComponentIDs.Count > 0)
            {
                // Component steps go through CheckSteps, which either starts the step on a
                // registered component or records which one to wait for.
                CheckSteps();
            }
            else if (step.WaitForPlayerTurnReady && _waitForTurnReady)
            {
                // Because _waitForTurnReady was just set, CheckSteps only removes the dialogue
                // here. The step then starts on PLAYER_TURN_READY.
                CheckSteps();
            }
            else
            {
                // A step with no event, components or turn wait starts at once.
                StartStep();
            }
        }

        private void LogFTEFunnelEvent()
        {
        }

        private void ClearGameEventListener()
        {
            if (_gameEventListener != null)
            {
                BELNEZA.Events.GameEventsManager.Instance.UnregisterListener(_gameEventId, _gameEventListener);
                _gameEventListener = null;
            }
        }

        /// <summary>
        /// On the last step, it saves completion and, when ContinueSequence is set, chains into the
        /// next available sequence. Otherwise it moves on by one step. For example, with 3 steps,
        /// index 1 becomes 2 and is initialised, while index 2 completes the sequence.
        /// </summary>
        private void AdvanceStep()
        {
            if (_ftueSteps.Count == 0)
            {
                return;
            }

            if (_currentStep >= _ftueSteps.Count - 1 && _ftueSteps[_currentStep].ContinueSequence)
            {
                CompleteSequence(() =>
                {
                    // This runs after CompleteSequence has cleared the steps. It falls back to the
                    // "fte_hub" sequence when the current sequence id has nothing left.
                    string nextFTE = GetNextAvailableFTE(_currentFTESequence);
                    if(nextFTE == null)
                    {
                        nextFTE = GetNextAvailableFTE("fte_hub");
                    }
                    StartFTE(nextFTE);
                });
                return;
            }
            else if (_currentStep >= _ftueSteps.Count - 1)
            {
                LogFTEFunnelEvent();

                CompleteSequence(() =>
                {
                });

                return;
            }
            else
            {
                LogFTEFunnelEvent();

                _currentStep++;

                InitStep();
            }
        }

        /// <summary>
        /// Starts the current step once nothing is pending. Components are tried in listed order
        /// and the first registered one is used. If none are registered, only the last listed id is
        /// recorded. For example, with ids [a, b], the manager waits for "b", and a later
        /// registration of "a" does not resume it.
        /// </summary>
        private void CheckSteps()
        {
            if (_ftueSteps == null || _currentStep >= _ftueSteps.Count)
            {
                return;
            }

            if (_waitForTurnReady)
            {
                if (_dialogController != null)
                {
                    _dialogController.RemoveDialogue();
                }
                return;
            }

            Client.Gamedata.FTEData step = _ftueSteps[_currentStep];
            if (step == null)
            {
                return;
            }

            if (_eventTrigger == ActorController.ActorEvents.NONE && _battleEventTrigger == BattleManager.BattleManagerEvents.NONE)
            {
                if (step.ComponentIDs.Count == 0)
                {
                    StartStep();
                }
                else if (step.ComponentIDs.Count > 0)
                {
                    for (int i = 0; i < step.ComponentIDs.Count; i++)
                    {
                        string componentId = step.ComponentIDs[i];
                        if (_componentDict.ContainsKey(componentId))
                        {
                            _waitForComponent = string.Empty;
                            StartStep(componentId);
                            break;
                        }
                        else if (i == step.ComponentIDs.Count - 1)
                        {
                            _waitForComponent = componentId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exactly one call to StartStepComponent happens on every path. endStepComponent stays
        /// true only when there is no dialogue and no dialogue controller.
        /// </summary>
        private void StartStep(string componentId = "")
        {
            if (_currentStep >= _ftueSteps.Count)
            {
                return;
            }

            Client.Gamedata.FTEData step = _ftueSteps[_currentStep];
            bool showDialog = false;
            bool endStepComponent = true;

            // When the step has dialogue, it is shown, and a tap on it runs the registered touch
            // callback or advances.
            if (step.Dialogue != null && step.Dialogue.Length > 0)
            {
                if (_dialogController == null)
                {
                    // The prefab is loaded once and reused across steps until CompleteSequence
                    // drops the reference.
                    GameObject temp = UIManager.LoadPrefab("UI/16.0_FTUE/FTUE_dialog", true, true, AssetManager.AssetStorage.TEMPORARY);
                    WindowsManager.Instance.AddToCanvas(temp, UILayer.DIALOGUE);
                    _dialogController = temp.GetComponent<FTEDialogController>();
                }
                else
                {
                    _dialogController.TriggerActive(true);
                }
                _dialogController.SetDialogue(step);
                showDialog = true;
                endStepComponent = false;

                _dialogController.TriggerActiveAction(() =>
                {

                });
                _dialogController.SetUpTapAction(() =>
                {
                    if (_touchCallback != null)
                    {
                        _touchCallback();
                    }
                    else
                    {
                         AdvanceStep();
                    }
                });
                StartStepComponent(step, componentId, showDialog);
            }
            else if (_dialogController != null)
            {
                _dialogController.TriggerActive(false);
                endStepComponent = false;
                _dialogController.TriggerActiveAction(() => {

                });
                StartStepComponent(step, componentId, showDialog);
            }
            if(endStepComponent)
            {
                StartStepComponent(step, componentId, showDialog);
            }
            
        }

        /// <summary>
        /// Saves completion for the current step's ID behind a throbber. On error, it only hides
        /// the throbber, so the steps and index stay as they were. On success, it stops listening
        /// to battle events and, if still on the last step, clears the steps and runs callback.
        /// </summary>
        private void CompleteSequence(System.Action callback)
        {
            if (_dialogController != null)
            {
                _dialogController.RemoveDialogue();
                // The reference is released so that the next sequence creates a new dialogue
                // object.
                _dialogController = null;
            }
            WindowsManager.ShowThrobber("tutorial_throbber");
            SettingsManager.Instance.CompleteFTECheckpoint(_ftueSteps[_currentStep].ID, (err, settings) =>
            {
                WindowsManager.HideThrobber("tutorial_throbber");
                if(err != null)
                {
                    return;
                }
                if (BattleManager.Instance != null)
                {
                    BattleManager.Instance.UnregisterBattleEventHandler(this);
                }
                if (_currentStep >= _ftueSteps.Count - 1)
                {
                    WindowsManager.Instance.TriggerTutorial(false);

                    _ftueSteps.Clear();
                    _currentStep = 0;

                    if (callback != null)
                    {
                        callback();
                    }
                }
            });            
        }

        /// <summary>
        /// Reports the step to telemetry and the "fte" funnel, using the step ID plus its 1-based
        /// index, so index 0 of step "x" gives "x_1". EventOnly steps advance straight away.
        /// Component steps show the component's instruction. Any other step turns tutorial input
        /// mode off.
        /// </summary>
        private void StartStepComponent(Client.Gamedata.FTEData step, string componentId, bool showDialog)
        {
            Client.RedshiftAnalytics eventData = new Client.RedshiftAnalytics();
            eventData.eventType = "fte";
            eventData.str_1 = step.ID + "_" + (_currentStep + 1);
            TelemetryManager.Instance.Send(eventData);

            AnalyticsManager.Instance.ReportFunnelEvent("fte", eventData.str_1);

            if (_ftueSteps[_currentStep].EventOnly)
            {
                AdvanceStep();
            }
            else if (step.ComponentIDs.Count > 0 && componentId != string.Empty)
            {
                // Tutorial input mode follows the component's CanReceiveInput.
                WindowsManager.Instance.TriggerTutorial(_componentDict[componentId].CanReceiveInput);
                // The touch callback is cleared before ShowInstruction, so only a callback
                // registered from here on replaces the tap-to-advance behaviour.
                UnregisterScreenAction();
                _componentDict[componentId].ShowInstruction(step);
                // A tap catcher is added only when tutorial mode is off, no dialogue trigger is
                // active and this step showed no dialogue.
                if (!WindowsManager.Instance.InTutorial && (_dialogController == null || !_dialogController.ActiveTrigger) && !showDialog)
                {
                    if (_dialogController == null)
                    {
                        GameObject temp = UIManager.LoadPrefab("UI/16.0_FTUE/FTUE_dialog", true, true, AssetManager.AssetStorage.TEMPORARY);
                        WindowsManager.Instance.AddToCanvas(temp, UILayer.DIALOGUE);
                        _dialogController = temp.GetComponent<FTEDialogController>();
                    }
                    // The dialogue is hidden and only its hit box is enabled, so a tap anywhere on
                    // it runs the touch callback or advances.
                    _dialogController.TriggerDisplay(false);
                    _dialogController.TriggerHitBox(true);
                    _dialogController.SetUpTapAction(() =>
                    {
                        _dialogController.TriggerDisplay(true);
                        _dialogController.TriggerActive(false, true);
                        if (_touchCallback != null)
                        {
                            _touchCallback();
                        }
                        else
                        {
                            AdvanceStep();
                        }
                    });
                }
            }
            else
            {
                WindowsManager.Instance.TriggerTutorial(false);
            }
        }
    }
}
