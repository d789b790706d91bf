/*
 * Lists the status effects on one actor in a scroll view, each with its family icon, an optional
 * modifier icon, a name, a description and a remaining turn count. SetActorController must be
 * called before UpdateStatus. With no actor set, UpdateStatus only shows the empty-state message
 * and leaves the previous list untouched. Otherwise it collects entries from two sources, the
 * consumables HazardManager reports for the actor and the actor's active properties, filtering
 * both with the same rules. It then toggles the empty message and marks the view dirty, which
 * calls back into CellCount and SetCell.
 */
using System.Collections.Generic;
using BELNEZA;
using Debug = BELNEZA.Debug;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    public class CharacterStatScrollview : MonoBehaviour, IScrollViewDelegate
    {
        /// <summary>
        /// The family to draw and the turn counter to show. Affinity icon entries store -1, which
        /// SetCell never displays.
        /// </summary>
        public class StatusConfig
        {
            public FamilyData FamilyData;
            public int Cooldown;
        }

        public ScrollView ScrollView;

        public GameObject NoStatsEffectsMessage;

        private ActorController _character;
        private List<StatusConfig> _statusConfigs = new List<StatusConfig>();

        private void Awake()
        {
            ScrollView.Delegate = this;
        }

        public void SetActorController(ActorController actorController)
        {
            _character = actorController;
        }

        public void UpdateStatus()
        {
            // Without an actor the list is neither cleared nor redrawn, so the view keeps its
            // previous cells while the empty message is shown.
            if (_character == null)
            {
                if (NoStatsEffectsMessage != null)
                {
                    NoStatsEffectsMessage.SetActive(true);
                }
                return;
            }

            _statusConfigs.Clear();

            // Each value is compared with the actor's TurnCount below to derive the turns left.
            Dictionary<ActorPropertiesControl.ActiveProperty, int> consumables = HazardManager.GetActiveComsumables(_character);

            foreach (ActorPropertiesControl.ActiveProperty activeProperty in consumables.Keys)
            {
                // Affinity icon entries look up their family directly by AffinityIconID and skip
                // all the family checks below.
                if (activeProperty.AffinityIconActiveProperty)
                {
                    FamilyData family = GamedataManager.Instance.Gamedata.Families.FindByPK(activeProperty.AffinityIconID);
                    StatusConfig config = new StatusConfig();
                    config.FamilyData = family;
                    config.Cooldown = -1;
                    _statusConfigs.Add(config);
                }
                else
                {
                    PropertyData propertyData = activeProperty.Property.GetPropertyData();
                    // Properties without a family are logged and skipped. The family "hide" is
                    // skipped silently, and any other family is looked up in lowercase.
                    if (string.IsNullOrEmpty(propertyData.Family))
                    {
                        Debug.LogError("Property family is not set for: " + propertyData.ID);
                        continue;
                    }

                    if (propertyData.Family == "hide")
                    {
                        continue;
                    }

                    FamilyData family = GamedataManager.Instance.Gamedata.Families.FindByPK(propertyData.Family.ToLower());
                    if (family == null)
                    {
                        Debug.LogError("Unknown status family: " + propertyData.Family);
                        continue;
                    }
                    StatusConfig config = new StatusConfig();
                    config.FamilyData = family;
                    // For example, a value of 7 with TurnCount 5 gives 2, and a BUFF or DEBUFF
                    // adds one to show 3. A difference of exactly -1 is left unchanged and stays
                    // hidden in SetCell.
                    int turnCounter = consumables[activeProperty] - _character.TurnCount;
                    if (turnCounter != -1)
                    {
                        if (activeProperty.Property.GetPropertyData().PropertyType == GameplayCommon.PropertyTypes.BUFF
                            || activeProperty.Property.GetPropertyData().PropertyType == GameplayCommon.PropertyTypes.DEBUFF)
                        {
                            turnCounter++;
                        }
                    }
                    config.Cooldown = turnCounter;
                    _statusConfigs.Add(config);
                }
            }

            // The second pass applies the same rules to the actor's active properties. Its entries
            // are appended after the consumables, with no de-duplication between the two sources.
            Dictionary<ActorPropertiesControl.ActiveProperty, int> actives = _character.PropertiesControl.GetActive();

            foreach (ActorPropertiesControl.ActiveProperty activeProperty in actives.Keys)
            {
                if (activeProperty.AffinityIconActiveProperty)
                {
                    FamilyData family = GamedataManager.Instance.Gamedata.Families.FindByPK(activeProperty.AffinityIconID);
                    StatusConfig config = new StatusConfig();
                    config.FamilyData = family;
                    config.Cooldown = -1;
                    _statusConfigs.Add(config);
                }
                else
                {
                    PropertyData propertyData = activeProperty.Property.GetPropertyData();
                    if (string.IsNullOrEmpty(propertyData.Family))
                    {
                        Debug.LogError("Property family is not set for: " + propertyData.ID);
                        continue;
                    }

                    if (propertyData.Family == "hide")
                    {
                        continue;
                    }

                    FamilyData family = GamedataManager.Instance.Gamedata.Families.FindByPK(propertyData.Family.ToLower());
                    if (family == null)
                    {
                        Debug.LogError("Unknown status family: " + propertyData.Family);
                        continue;
                    }
                    StatusConfig config = new StatusConfig();
                    config.FamilyData = family;
                    int turnCounter = actives[activeProperty] - _character.TurnCount;
                    if (turnCounter != -1)
                    {
                        if (activeProperty.Property.GetPropertyData().PropertyType == GameplayCommon.PropertyTypes.BUFF
                           || activeProperty.Property.GetPropertyData().PropertyType == GameplayCommon.PropertyTypes.DEBUFF)
                        {
                            turnCounter++;
                        }
                    }
                    config.Cooldown = turnCounter;
                    _statusConfigs.Add(config);

                }
            }

            if (NoStatsEffectsMessage != null)
            {
                // The message shows only when neither pass produced an entry.
                NoStatsEffectsMessage.SetActive(_statusConfigs.Count <= 0);
            }
            ScrollView.SetDirty();
        }

        public int CellCount()
        {
            int count = _statusConfigs.Count;
            return count;
        }

        public string GetCellPath(int index)
        {
            return "UI/1.0_Results/StatusEffectCell";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            // Cells without a StatusEffectCell component are left as they are.
            StatusEffectCell statusCell = cell.GetComponent<StatusEffectCell>();

            if (statusCell == null)
            {
                return;
            }

            StatusConfig config = _statusConfigs[index];
            // Set the status effect icon
            statusCell.Icon.sprite = config.FamilyData.GetIcon();

            // Set the status modifier icon
            if ((config.FamilyData.GetModifier() == null))
            {
                // The modifier icon is hidden here and re-enabled below when a modifier exists.
                statusCell.ModifierIcon.enabled = false;
            }
            else
            {
                statusCell.ModifierIcon.sprite = config.FamilyData.GetModifier();
                statusCell.ModifierIcon.enabled = true;
            }

            // Name and description come from the family rather than the property, so properties
            // sharing a family look identical apart from the counter.
            statusCell.Name.text = config.FamilyData.GetLocalizedName();
            statusCell.Description.text = config.FamilyData.GetLocalizedDescription();

            // Only positive counts are shown; zero and negative hide the counter.
            if (config.Cooldown > 0)
            {
                statusCell.Cooldown.text = config.Cooldown.ToString();
                statusCell.Cooldown.gameObject.SetActive(true);
            }
            else
            {
                statusCell.Cooldown.gameObject.SetActive(false);
            }
        }
    }
}
