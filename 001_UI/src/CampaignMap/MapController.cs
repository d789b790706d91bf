/*
 * Loads a campaign map for the game mode. Open picks either one chapter's map or the world map
 * from the mode config. Each loader destroys any current map canvas, loads the map scene, then
 * instantiates the canvas prefab and hands it this controller. The config object is shared with
 * the chapter canvas and updated here when a chapter loads, and OnLoadPrevMode later reads its
 * previous-mode fields to leave the map.
 */
using UnityEngine;
using System;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;

namespace CampaignMap
{
	public class MapController : MonoBehaviour
	{
        private CampaignMode.Config    _config;
        private GameObject             _mapCanvas;
        private string                 _selectedCharacterID;

		public CampaignMode.Config ModeConfig
		{
			get { return _config; }
		}

        public void Open(CampaignMode.Config config, Action onComplete)
		{
			_config = config;

			// Both fields must differ from -1 to open a chapter directly; -1 in either one falls
			// back to the world map.
			if(config.ChapterToLoad != -1 && config.DifficultyToLoad != -1)
			{
				LoadChapterMap(config.ChapterToLoad, config.DifficultyToLoad, onComplete);
			}
			else
			{
				LoadWorldMap(() =>
				{
					onComplete();
				});
			}
		}

        public void OnDestroy()
        {
            if (_mapCanvas != null)
            {
                GameObject.Destroy(_mapCanvas);
            }
        }

        public void ResetSelection()
		{
			// Needs Open to have run first, since _config is only assigned there.
			_config.Reset();
		}

		public void LoadChapterMap(int chapter, int difficulty, Action onComplete = null)
        {
            if(_mapCanvas != null)
            {
                GameObject.Destroy(_mapCanvas);
            }

			string chap = chapter.ToString();
			// Pads to two digits, so chapter 3 gives "03", the scene
			// Chapter_Map_03_merged_Bundle/Chapter_Map_03_merged and the prefab GameMap03; chapter
			// 12 stays "12".
			if(chap.Length < 2)
			{
				chap = "0" + chap;
			}

			string mapScene = "Chapter_Map_"+chap+"_merged_Bundle/Chapter_Map_"+chap+"_merged";
			// Written into the shared config before the load, so the config records the chapter
			// and difficulty of the map now open.
			_config.ChapterToLoad = chapter;
			_config.DifficultyToLoad = difficulty;
			BELNEZA.AssetManager.Instance.LoadScene(mapScene, () => 
			{
                UI.AbilityBase.Preload();
                // These are the popup prefab paths that the battle nodes open later.
                UI.UIManager.LoadPrefab("UI/2.0_Campaign/2.2.5_BattleNode_1", false, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                UI.UIManager.LoadPrefab("UI/2.0_Campaign/2.2.5_SelectHero", false, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                // Kept so that the next load or OnDestroy can destroy this canvas.
                _mapCanvas = UI.UIManager.LoadPrefab("Gameboard/Prefabs/GameMap" + chap, true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                MapCanvasChapterController chapCanvasController = _mapCanvas.GetComponentInChildren<MapCanvasChapterController>();
                chapCanvasController.Init(this, _config, onComplete);
            });
        }

        public void LoadWorldMap(Action onComplete = null)
        {
            if (_mapCanvas != null)
            {
                GameObject.Destroy(_mapCanvas);
            }

            BELNEZA.AssetManager.Instance.LoadScene("World_Map_merged_Bundle/World_Map_merged", () =>
            {
                _mapCanvas = UI.UIManager.LoadPrefab("Gameboard/Prefabs/WorldMap", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                MapCanvasWorldController chapCanvasController = _mapCanvas.GetComponentInChildren<MapCanvasWorldController>();
                chapCanvasController.Init(this, onComplete);
            });
        }

		public void OnLoadPrevMode(Action onFade = null)
		{
			GameModeManager.GameModeType prevMode = _config.PrevModeType;
			System.Object prevData = _config.PrevModeData;

			// With no previous mode recorded, leaving the map falls back to the main mode with a
			// fresh config.
			if(prevMode == GameModeManager.GameModeType.Undefined)
			{
				prevMode = GameModeManager.GameModeType.MainMode;
				prevData = new MainMode.Config();
			}
            GameModeManager.Instance.SetMode(prevMode, prevData, () =>
			{
				if(onFade != null)
				{
					onFade();
				}
			});
		}
    }
}
