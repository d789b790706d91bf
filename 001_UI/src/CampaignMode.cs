/*
 * Runs the campaign map as a game mode. Loading takes the config from Data, marks two FX prefabs
 * as temporary, opens the top bar and a MapController, then waits for the map's callback.
 * Unloading closes popup windows and releases the map audio bank. Both fades go through the
 * loading view unless the config turns the fader off.
 */
using System.Collections;
using UnityEngine;

using C2.Client;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using CampaignMap;
using UI;
using BELNEZA;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;

public class CampaignMode : GameMode {

    /// <summary>
    /// Options passed in as the mode's Data. Reset clears only the chapter, difficulty, completed
    /// campaign, campaign to open and dialogue, and leaves every flag and FTE_ID as they were.
    /// </summary>
    public class Config : BaseModeConfig {

        public int ChapterToLoad = -1;
        public int DifficultyToLoad = -1;
        public CampaignData CompletedCampaign = null;
        public string CampaignToOpen;
        public string FTE_ID = "fte_campaign";

        public bool NewChapterUnlocked = false;
        public bool LastAvailableChapterComplete = false;

        public bool UseFader = true;
        public bool OpenHeroScreen = true;
        public string DialogueID = string.Empty;

        public void Reset() {
            // NOTE this means we always default to the first chapter
            // when exiting and entering again the campaign
            ChapterToLoad = -1;
            DifficultyToLoad = -1;
            CompletedCampaign = null;
            CampaignToOpen = string.Empty;
            DialogueID = string.Empty;
        }
    }

    public Config _config;

    public override IEnumerator OnLoad() {
        AudioManager.Instance.LoadAudioBank("map");

        // If Data is not a Config, this is null. FadeIn and FadeOut repeat the cast whenever
        // _config is still null.
        _config = Data as Config;

        // mark assets preloaded by UIManager that should be destroyed on exit
        UI.UIManager.LoadPrefab("UI/FX/GameMapGateUnlockFX", false, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
        UI.UIManager.LoadPrefab("UI/FX/GameMapNodeActivateFX", false, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

        bool loading = true;

        UI.GlobalTopBarController.OpenTopBar("UI/0.0_Global/GlobalTopBar_v2");

        MapController manager = gameObject.AddComponent<MapController>();
        // Only MapController's completion callback clears loading. Until it does, the loop below
        // yields once per frame.
        manager.Open(_config, () => { loading = false; });

        while (loading) {
            yield return null;
        }
    }

    public override IEnumerator OnUnload() {
        WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);
        AudioManager.Instance.UnloadAudioBank("map");
        yield return null;
    }

    public override IEnumerator FadeIn() {
        if (_config == null) {
            _config = Data as Config;
        }

        // With the fader off, the coroutine waits a single frame and ends without touching the
        // loading view.
        if (!_config.UseFader) {
            yield return null;
            yield break;
        }

        bool fading = true;

        WindowsManager.Instance.FadeInFromLoadingView(() => { fading = false; });
        while (fading) {
            yield return null;
        }
    }

    public override IEnumerator FadeOut() {
        if (_config == null) {
            _config = Data as Config;
        }

        if (!_config.UseFader) {
            yield return null;
            yield break;
        }

        bool fading = true;

        // Uses the same callback-and-poll wait as FadeIn, but toward the loading view instead of
        // away from it.
        WindowsManager.Instance.FadeOutToLoadingView(() => { fading = false; }, null, true);
        while (fading) {
            yield return null;
        }
    }

    public override void OnReady() {
    }
}
