/*
 * Builds the campaign map for a chapter. It places a node for each quest along loft splines, sets
 * how far each path is drawn, and animates newly unlocked paths after a battle. Awake indexes each
 * loft's two layers; the second one holds the visible path length. SetUpChapter stores the canvas
 * and config that RefreshNodes and its callbacks read, then calls RefreshNodes. RefreshNodes
 * collects the nodes unlocked by the completed quest, focuses the camera, then plays the outro
 * dialogue or starts path growth. GrowPath extends each unlocked path and shows its node, and
 * UpdatePaths flags every loft for a one-frame rebuild.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BELNEZA;
using Debug = BELNEZA.Debug;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using UI;
using UnityEngine;

namespace CampaignMap
{
    public class MapPathsController : MonoBehaviour
    {
        /// <summary>
        /// Indexed by CampaignData.PathID, so the list order must match the quest data.
        /// </summary>
        [SerializeField]
        public List<MegaLoftLayerBase> Lofts;

        /// <summary>
        /// Seconds GrowPath takes to extend a path to its new length.
        /// </summary>
        [SerializeField]
        public float PathGrowTime = 1.0f;

        /// <summary>
        /// Loft components gathered in Awake for the bulk rebuild in UpdatePaths.
        /// </summary>
        private List<MegaShapeLoft> _lofts = new List<MegaShapeLoft>();

        /// <summary>
        /// Each loft's two MegaLoftLayerSimple components; index 1 is the layer whose pathLength
        /// changes.
        /// </summary>
        private Dictionary<MegaLoftLayerBase, MegaLoftLayerSimple[]> _loftLayerDict = new Dictionary<MegaLoftLayerBase, MegaLoftLayerSimple[]>();

        /// <summary>
        /// Kept in step with _unlockedQuests: entry i of one belongs to entry i of the other, and
        /// StartUpdatePaths reads both by the same index.
        /// </summary>
        private List<MapNodeBaseController> _unlockedNodes = new List<MapNodeBaseController>();
        private List<CampaignData> _unlockedQuests = new List<CampaignData>();

        /// <summary>
        /// Controllers created so far. Later RefreshNodes calls reuse them instead of loading the
        /// prefab again.
        /// </summary>
        private Dictionary<CampaignData, MapNodeBaseController> _mapNodeDict = new Dictionary<CampaignData, MapNodeBaseController>();

        private MapCanvasController _canvasController;
        private CampaignMode.Config _config;

        void OnEnable()
        {
            GameEventsManager.Instance.RegisterListener("OPEN_CAMPAIGN_NODE", OnOpenNodeEvent);
        }

        void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("OPEN_CAMPAIGN_NODE", OnOpenNodeEvent);
        }

        private void OnOpenNodeEvent(object obj)
        {
            // Payloads that are not CampaignData are ignored. The match below compares ID and
            // Difficulty instead of using a key lookup, so a different instance of the same quest
            // still selects its node.
            CampaignData data = obj as CampaignData;
            if (data != null)
            {
                foreach(CampaignData nodeData in _mapNodeDict.Keys)
                {
                    if (data.ID == nodeData.ID && data.Difficulty == nodeData.Difficulty)
                    {
                        _mapNodeDict[nodeData].OnSelectNode();
                        break;
                    }
                }
            }
        }

        void Awake()
        {
            // Setup stops at the first loft that lacks exactly two layers or a spline, leaving
            // later lofts unregistered. A loft without MegaShapeLoft is only left out of the bulk
            // rebuild.
            for (int i = 0; i < Lofts.Count; i++)
            {
                MegaLoftLayerSimple[] layers = Lofts[i].GetComponents<MegaLoftLayerSimple>();

                if (layers.Length != 2)
                {
                    Debug.LogError("Loft layers not set up!");
                    return;
                }

                // Added before the spline check, so a loft that fails that check still has its
                // layers registered.
                _loftLayerDict.Add(Lofts[i], layers);

                // First spline is the path!
                if (Lofts[i].layerPath.splines.Count < 1)
                {
                    Debug.LogError("Loft splines not set up!");
                    return;
                }

                MegaShapeLoft loft = Lofts[i].GetComponent<MegaShapeLoft>();
                if (loft == null)
                {
                    Debug.LogError("Lofts need a MegaShapeLoft script.");
                    continue;
                }

                _lofts.Add(loft);
            }
        }

        public void SetUpChapter(Campaign campaign, MapCanvasController canvasController, CampaignMode.Config config)
        {
            // Must run before RefreshNodes, which reads _canvasController and _config.
            _canvasController = canvasController;
            _config = config;

            RefreshNodes(campaign, config.CompletedCampaign, config.CampaignToOpen);
        }

        public void RefreshNodes(Campaign campaign, CampaignData completedCampaign, string campaignToOpen)
        {
            // The order of this list decides which quest counts as first, as the previous node and
            // as the last unlocked one.
            List<CampaignData> campaignList = GamedataManager.Instance.Gamedata.Campaign.FilterByCampaign(campaign);

            // Cleared on each refresh, so only nodes unlocked by this completedCampaign grow.
            _unlockedNodes.Clear();
            _unlockedQuests.Clear();

            Dictionary<int, Node> nodeDict = new Dictionary<int, Node>();
            for (int i = 0; i < campaign.Nodes.Count; i++)
            {
                // Node entries keyed by Id; a duplicate Id makes Dictionary.Add throw.
                nodeDict.Add(campaign.Nodes[i].Id, campaign.Nodes[i] );
            }
            
            MapNodeBaseController previousController = null;
            MapNodeBaseController unlockedController = null;

            for (int i = 0; i < campaignList.Count; i++)
            {
                CampaignData data = campaignList[i];


                // Valid IDs run from 0 to Lofts.Count - 1. With three lofts, 3 or -1 is logged and
                // the quest is skipped.
                if (data.PathID < 0 || data.PathID > Lofts.Count - 1)
                {
                    Debug.LogError("Quest has an invalid path ID: " + data.FriendlyName + ", " + data.PathID);
                    continue;
                }

                MapNodeBaseController controller = null;

                // If the node has been created before, then grab the component!
                if (_mapNodeDict.ContainsKey(data))
                {
                    controller = _mapNodeDict[data];
                }
                else
                {
                    GameObject prefab = UIManager.LoadPrefab("Gameboard/Prefabs/MapNode" + data.GetIconId(), true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                    prefab.transform.SetParent(transform, false);

                    controller = prefab.GetComponent<MapNodeBaseController>();
                    if (controller == null)
                    {
                        Debug.LogError("MapNodeController script not attached to the prefab!");
                        // Returns from the whole refresh, which skips camera focus, dialogue and
                        // path growth.
                        return;
                    }

                    // This is all for positioning particles up top of the nodes since the nodes are on path, we can't put them in the prefab or they will be stretched.
                    int segment = 0;
                    // Finds the point at PathPercentage along the loft's first spline, converts it
                    // to world space and lifts it by NodeHeight so the node sits above the path.
                    Vector3 offset = Lofts[data.PathID].layerPath.splines[0].Interpolate(data.PathPercentage, true, ref segment);

                    Vector3 worldPos = Lofts[data.PathID].transform.TransformPoint(offset);
                    prefab.transform.position = new Vector3(worldPos.x, worldPos.y + controller.NodeHeight, worldPos.z);

                    controller.SetUpNode(data, this);
                    _mapNodeDict.Add(data, controller);

                    // Gotta rotate UI objects backwards so that camera can lookat them ok
                    Vector3 rotation = controller.transform.localEulerAngles;
                    // Tilts the node toward the map camera: a camera at 60 degrees on x gives the
                    // node -30.
                    rotation.x = -(90 - _canvasController.MapCamera.transform.localEulerAngles.x);
                    controller.transform.localEulerAngles = rotation;
                }


                // Every node starts hidden; a quest with no node entry stays hidden.
                controller.ToggleActive(false, false);

                // If a node JSON exists, then override the node settings
                if (!nodeDict.ContainsKey(data.Node)) continue;

                Node node = nodeDict[data.Node];

                controller.UpdateNode(node);

                // Check if the prereq node has been completed in the json, then progress the path
                if (completedCampaign != null && data.PreReqID == completedCampaign.ID)
                {
                    // Nodes unlocked by the quest just completed stay hidden here; GrowPath shows
                    // them once their path has grown.
                    _unlockedNodes.Add(controller);
                    _unlockedQuests.Add(data);
                    unlockedController = controller;
                }
                else
                {

                    // Only the first node is unlocked by default
                    if (i > 0)
                    {
                        // Everything that's not the first node stays as 0 paths until a node is completed
                        MegaLoftLayerSimple[] layers = _loftLayerDict[Lofts[data.PathID]];
                        // Draws the path up to this node's position. When several quests share a
                        // loft, the last one in list order sets the length.
                        layers[1].pathLength = data.PathPercentage;
                    }

                    bool completed = campaign.FindNode(data.Node).IsCompleted();
                    // Shown with its completion state, taken from the campaign's own node lookup.
                    controller.ToggleActive(true, completed);
                }


                // Remembers the last node that had an entry, for camera focus when nothing was
                // unlocked.
                previousController = controller;

                // If the config has a specific quest to focus on, then we'll open that battle for them
                if (data.ID == campaignToOpen)
                {
                    MapNodeBattleController battleController = controller.GetComponent<MapNodeBattleController>();
                    if (battleController != null)
                    {
                        if (_config.OpenHeroScreen)
                        {
                            battleController.OpenHeroScreen();
                        }
                        else
                        {
                            battleController.OnSelectNode();
                        }
                    }

                    // Clears only the config. The local campaignToOpen is unchanged, so a later
                    // quest in this loop with the same ID is opened as well.
                    _config.CampaignToOpen = string.Empty;
                }
            }

            
            // Focus camera on unlock node we just finished, or the latest unlocked one. Or the previous one.
            if (unlockedController != null)
            {
                // Prefers the last unlocked node in list order.
                _canvasController.MapCamera.FocusOn(unlockedController.transform.position);
            }
            else if (previousController != null)
            {
                _canvasController.MapCamera.FocusOn(previousController.transform.position);
            }

            // If we arrived here from a battle then continue the journey!
            if (completedCampaign != null && completedCampaign.DialogOutro != null)
            {
                List<DialogueData> dialogue = GamedataManager.Instance.Gamedata.Dialogue.GetDialogueSequence(completedCampaign.DialogOutro);

                // The callback reads the completedCampaign parameter, not
                // _config.CompletedCampaign, so the clear at the end of this method does not
                // affect it.
                Dialogs.DialogManager.Instance.ShowDialogs(dialogue, () =>
                {                   
                    // If this is the last node of the last chapter available, then we need to play the outro!
                    if (_config.NewChapterUnlocked || _config.LastAvailableChapterComplete)
                    {
                        CampaignMode.Config config = new CampaignMode.Config();
                        // Chapter 3 gives "DIALOGUE_CH3_END".
                        config.DialogueID = "DIALOGUE_CH" + completedCampaign.Chapter + "_END";
                        config.LastAvailableChapterComplete = _config.LastAvailableChapterComplete;

                        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CampaignMode, config, () =>
                        {
                            Dialogs.DialogManager.Instance.ManualHideDialogs();
                        }, true);
                        OnBattleComplete();                        
                    }
                    else
                    {
                        Dialogs.DialogManager.Instance.ManualHideDialogs();
                        StartUpdatePaths();

                        if (Setup.FTEEnabled)
                        {
                            FTESequence();
                        }
                        else
                        {
                            UI.RateMyAppUtil.Trigger();
                        }
                    }
                }, true);
            }
            else
            {
                StartUpdatePaths();

                if (Setup.FTEEnabled)
                {
                    FTESequence();
                }
                else
                {
                    RateMyAppUtil.Trigger();
                }                
            }
            // Runs as soon as the dialogue is requested or path growth has started. On the
            // chapter-switch branch it also runs inside the dialogue callback.
            OnBattleComplete();
        }

        private void StartUpdatePaths()
        {
            // Starts one GrowPath per unlocked node, all at once, then UpdatePaths.
            for (int i = 0; i < _unlockedNodes.Count; i++)
	        {
                MegaLoftLayerBase loftData = Lofts[_unlockedQuests[i].PathID];

                MegaLoftLayerSimple[] layers = _loftLayerDict[loftData];
                StartCoroutine(GrowPath(layers[1], _unlockedQuests[i].PathPercentage, _unlockedNodes[i]));
	        }

            StartCoroutine(UpdatePaths());
        }

        void OnBattleComplete()
        {
            // Clears the one-shot fields so that a later refresh with the same config does not
            // reopen a quest or replay an unlock.
            _config.CampaignToOpen = string.Empty;
            _config.CompletedCampaign = null;
        }

        void FTESequence()
        {
            // Asks for the next chapter FTE with false first, then with true. The rating prompt
            // shows only when neither call returns one.
            string fteToCheck = BELNEZA.FTE.FtueManager.Instance.GetNextAvailableFTE("fte_chapter_", false);
            if (!string.IsNullOrEmpty(fteToCheck))
            {
                BELNEZA.FTE.FtueManager.Instance.StartFTE(fteToCheck);
            }
            else
            {
                // check  for offline stuff
                fteToCheck = BELNEZA.FTE.FtueManager.Instance.GetNextAvailableFTE("fte_chapter_", true);
                if (fteToCheck != null)
                {
                    BELNEZA.FTE.FtueManager.Instance.StartFTE(fteToCheck);
                }
            }

            // only check and if no FTE to check, trigger rating
            if (string.IsNullOrEmpty(fteToCheck))
            {
                UI.RateMyAppUtil.Trigger();
            }            

        }

        private IEnumerator GrowPath(MegaLoftLayerSimple layer, float targetLength, MapNodeBaseController nodeController)
        {
            // Sad padding to wait until the battle complete popup has faded away...
            while (BELNEZA.Keystone.UI.WindowsManager.Instance.Fading()) yield return null;

            // The FX object rides along the growing path and is destroyed when growth ends.
            GameObject pathFXObject = UIManager.LoadPrefab("Gameboard/Prefabs/MapPathFX", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            pathFXObject.transform.SetParent(transform, false);
            MegaShapeLoft loft = layer.GetComponent<MegaShapeLoft>();

            float time = 0.0f;
            float startLength = layer.pathLength;
            while (time < PathGrowTime)
            {
                time += Time.deltaTime;
                // Mathf.Lerp clamps t at 1, so an overshooting last frame stops at the target.
                // With a start of 0.2, a target of 0.5 and PathGrowTime 1, the length at 0.25 s is
                // 0.275.
                layer.pathLength = Mathf.Lerp(startLength, targetLength, time / PathGrowTime);

                // Move the particles along the path as well!!
                int nodeSeg = 0;
                Vector3 nodeOffset = layer.layerPath.splines[0].Interpolate(layer.pathLength, true, ref nodeSeg);

                Vector3 nodeWorldPos = layer.transform.TransformPoint(nodeOffset);
                pathFXObject.transform.position = new Vector3(nodeWorldPos.x, nodeWorldPos.y + nodeController.NodeHeight, nodeWorldPos.z);

                // rebuild stays true for exactly one frame, so the loft mesh regenerates once at
                // the new length.
                loft.rebuild = true;

                yield return null;

                loft.rebuild = false;
            }

            if(pathFXObject != null)
                Destroy(pathFXObject);

            // Make sure we land exactly on target
            layer.pathLength = targetLength;
            // The length is also set here when PathGrowTime is zero or less and the loop never
            // runs. The node is then shown as not completed, since it has only just been unlocked.
            nodeController.ToggleActive(true, false);
            nodeController.PlayUnlockFX();
        }

        private IEnumerator UpdatePaths()
        {
            // Rebuild all the paths that were changed over one frame to avoid a performance spike while the FX are already going on
            for (int i = 0; i < _lofts.Count; i++)
            {
                // Setting rebuild for a single frame lets every changed loft regenerate once.
                _lofts[i].rebuild = true;
            }

            yield return null;

            for (int i = 0; i < _lofts.Count; i++)
            {
                _lofts[i].rebuild = false;
            }
        }
    }

}
