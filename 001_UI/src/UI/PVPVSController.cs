/*
 * Holds battle mode data given by Init and, on start, closes itself, opens a fade window, and runs
 * a coroutine that preloads the level before entering battle. Init must run before OnStart,
 * because the coroutine reads LevelID from the stored data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone;
using BELNEZA.Client.Model;
using UI;


namespace UI
{
    public class PVPVSController : WindowController
    {
        //Players
        public class PlayerData
        {
            public string Name;
            public Character Character;
            public List<Character> Companions;
        }

        public int score;

        private List<Character> _characters = new List<Character>();
        public PlayerData _aiData = new PlayerData();
        public PlayerData _userData = new PlayerData();

        private BattleMode.ModeData _modeData;
        public void Init(BattleMode.ModeData modeData)
        {
            _modeData = modeData;
        }

        public void OnStart()
        {
            Close();
            WindowsManager.Instance.OpenWindow("FadeWindow", UILayer.L0);
            StartCoroutine(Co_TransitionToBattleMode());
        }

        IEnumerator Co_TransitionToBattleMode()
        {
            WindowsManager.Instance.OpenWindow(Constants.Resources.ThrobberWindow, UILayer.L0);
            WindowsManager.Instance.PreLoad("TopPanel", _modeData.LevelID);
            // Polls once per frame, with the throbber showing, until preloading reports it is no
            // longer busy.
            while(WindowsManager.Instance.PreLoadIsBusy)
            {
                yield return null;
            }
            WindowsManager.Instance.HideWindow(Constants.Resources.ThrobberWindow);
            // All windows are closed only after preloading ends. The mode is then set and battle
            // entered, and the user service is unlocked last.
            WindowsManager.Instance.CloseAll(true);

            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BattleMode, _modeData);
            GameModeManager.Instance.GoToBattle();

            //Unlock User Service
            ClientManager.Instance.UnlockUserService();
        }
    }
}
