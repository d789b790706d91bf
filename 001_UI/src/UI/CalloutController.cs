/*
 * Turns battle outcomes into floating on-screen callouts above actors.
 * ConvertOutputInfoToCalloutInfo splits one OutputData into an ordered list of CalloutInfo
 * entries. ShowCalloutInfo picks a prefab for each entry, sets its text, places it over the target
 * actor and plays its "Play" trigger, destroying the object from the trigger's callback. Callout
 * text embeds TextMeshPro sprite tags whose indices come from the static IconBonusIndexDict, which
 * PreloadCalloutPrefabs fills from the "icons_callout_bonus" sprite asset and GetCalloutText
 * refills if it is empty. While a callout is alive, Update keeps it over its actor when the actor
 * moves.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone;

namespace UI
{
    /// <summary>
    /// One component sits on each spawned callout object. The static methods create instances from
    /// prefabs, and each instance only tracks its actor and runs its own animation.
    /// </summary>
    public class CalloutController : MonoBehaviour
    {
        /// <summary>
        /// PlayAnimation enables this animator and fires its trigger, and the spawned object is
        /// destroyed from that trigger's callback.
        /// </summary>
        public Animator TextAnimator;
        /// <summary>
        /// Optional on a prefab; both ShowText and ShowCalloutInfo check it for null before writing
        /// text into it.
        /// </summary>
        public TextMeshProUGUI DynamicText;
        /// <summary>
        /// Only the BonusText path for AFFINITY_DAMAGE assigns a sprite here, and only when the
        /// prefab has this image.
        /// </summary>
        public Image DynamicIcon;
        /// <summary>
        /// Set only on the separate critical and dodge objects spawned in ShowCalloutInfo; ordinary
        /// callouts leave it unset.
        /// </summary>
        [HideInInspector]
        public CalloutInfo Info;
        /// <summary>
        /// These are localization keys passed to LocalizationManager.Localize, not display text.
        /// </summary>
        public const string BONUS_CALLOUT = "ID_CALLOUT_BONUS";
        public const string HEALED_CALLOUT = "ID_CALLOUT_HEALED";
        public const string SHIELD_CALLOUT = "ID_CALLOUT_SHIELD";
        public const string NULLIFIED_CALLOUT = "ID_CALLOUT_NULLIFIED";
        public const string DRAINED_CALLOUT = "ID_CALLOUT_DRAINED";
        public const string RESISTED_CALLOUT = "ID_CALLOUT_RESISTED";
        public const string DODGE_CALLOUT = "ID_CALLOUT_DODGE";
        public const string MANA_CALLOUT = "ID_CALLOUT_MANA";
        //callout type icons
        private const string BUFF = "buff";
        private const string DEBUFF = "debuff";
        /// <summary>
        /// These are sprite names used as keys into IconBonusIndexDict; GetElementalDamageIcon and
        /// GetCalloutText place them after a family or element icon.
        /// </summary>
        private const string NULLIFY = "nullify";
        private const string ABSORB = "absorb";
        private const string MELEE_REDUCTION = "meleereduc";
        private const string RANGED_REDUCTION = "rangereduc";
        /// <summary>
        /// HIDE_CALLOUT and TEXT_ONLY_CALLOUT are compared against FamilyData.Callout in
        /// GetCalloutText rather than looked up as sprites.
        /// </summary>
        private const string HIDE_CALLOUT = "hide";
        private const string TEXT_ONLY_CALLOUT = "textonly";

        /// <summary>
        /// Starts at 80. PreloadCalloutPrefabs replaces it with 100 minus the positive
        /// "bat_eva_mit" constant, so a constant of 30 gives 70.
        /// </summary>
        private static int DamageBlock = 80;
        /// <summary>
        /// The actor this callout follows in Update. Only ShowCalloutInfo sets it, so callouts made
        /// by ShowText stay where they were placed.
        /// </summary>
        public ActorController TargetActor;
        public HazardCalloutController HazardCallout;
        /// <summary>
        /// Maps sprite names in the icons_callout_bonus TMP sprite asset to their sprite ids, which
        /// become the index in rich-text sprite tags. It is static and is never cleared, so all
        /// callouts share it and each name is stored at most once.
        /// </summary>
        public static Dictionary<string, int> IconBonusIndexDict = new Dictionary<string, int>();
        /// <summary>
        /// Vector3.zero means no position has been recorded yet; Update records a position before
        /// it moves anything.
        /// </summary>
        public Vector3 PreviousActorPosition = Vector3.zero;

        /// <summary>
        /// One entry to display: a type that selects the prefab and sound, the text to show, and
        /// the source property data.
        /// </summary>
        public class CalloutInfo
        {
            /// <summary>
            /// ShowCalloutInfo switches on these values; TEXT, NONE and CRITICAL fall through to
            /// its default CommonText prefab.
            /// </summary>
            public enum InfoTypes
            {
                NONE,
                DAMAGE,
                HEAL,
                AILMENT,
                BUFF,
                DEBUFF,
                RESIST,
                NULLIFY,
                DODGE,
                DRAIN,
                AFFINITY_DAMAGE,
                ELEMENTAL_DAMAGE,
                CRITICAL,
                TEXT,
                MANA,
                SHIELD,
            }
            public InfoTypes InfoType;
            /// <summary>
            /// ShowCalloutInfo shows this text as it is, so it may hold TMP sprite tags; only
            /// ShowText localizes the text it is given.
            /// </summary>
            public string CalloutText = string.Empty;
            /// <summary>
            /// The suffix of the card icon path that ShowCalloutInfo loads for AFFINITY_DAMAGE
            /// callouts.
            /// </summary>
            public string IconString = string.Empty;
            public string PropertyID = string.Empty;
            public bool CriticalHit;
            public bool Dodged;
            public PropertyData PropertyData;
            /// <summary>
            /// Set on the numeric entries that follow a descriptive entry in the lists built below,
            /// and on the bonus entries.
            /// </summary>
            public bool QuickCallout;
            public List<string> StartAdditionalCallouts = new List<string>();
            public List<string> EndAdditionalCallouts = new List<string>();

            /// <summary>
            /// The damage types count as damage, and so does an AILMENT whose property targets
            /// "hp", which is what ConvertOutputInfoToCalloutInfo produces for an hp MODIFY with a
            /// non-positive value. The AILMENT case dereferences PropertyData, so an AILMENT info
            /// needs that field set.
            /// </summary>
            public static bool IsDamageType(CalloutInfo info)
            {
                switch (info.InfoType)
                {
                    case InfoTypes.DAMAGE:
                    case InfoTypes.AFFINITY_DAMAGE:
                    case InfoTypes.ELEMENTAL_DAMAGE:
                        return true;
                    case InfoTypes.AILMENT:
                        if (info.PropertyData.TID == "hp")
                            return true;
                        break;
                }
                return false;
            }

            /// <summary>
            /// Builds a TEXT entry, which ShowCalloutInfo shows with the default CommonText prefab.
            /// </summary>
            public static CalloutInfo TextToCalloutInfo(string text)
            {
                return new CalloutInfo { InfoType = InfoTypes.TEXT, CalloutText = text };
            }

            /// <summary>
            /// Splits one output into ordered callouts, usually a descriptive icon-and-name entry
            /// first and then the numeric entry. Successful hits go through the property-type
            /// switch. Misses are checked in order as an elemental null, then a resist, then a
            /// dodge for damage. A success whose type has no case returns an empty list, and so
            /// does a miss that is not nullified, not resisted and not damage.
            /// </summary>
            public static List<CalloutInfo> ConvertOutputInfoToCalloutInfo(OutputData outputInfo)
            {
                List<CalloutInfo> calloutInfos = new List<CalloutInfo>();
                // The base entry used by most branches. Its PropertyID and PropertyData are filled
                // here first, and the reduction check at the end reads its InfoType.
                CalloutInfo calloutInfo = new CalloutInfo();
                calloutInfo.PropertyID = outputInfo.Data.ID;
                calloutInfo.PropertyData = outputInfo.Data;
                GameplayCommon.PropertyTypes propertyType = outputInfo.Data.PropertyType;
                // A MODIFY on "hp" is re-typed by sign. Positive shows as HEAL, zero or negative
                // as AILMENT. Only the local propertyType changes; Data.PropertyType keeps its
                // value, which the dodge branch still reads. The HEAL and AILMENT cases pass the
                // re-typed value to GetCalloutText.
                if (propertyType == GameplayCommon.PropertyTypes.MODIFY && outputInfo.Data.TID == "hp")
                {
                    if (outputInfo.OutputValue > 0)
                        propertyType = GameplayCommon.PropertyTypes.HEAL;
                    else
                        propertyType = GameplayCommon.PropertyTypes.AILMENT;
                }

                if (outputInfo.SuccessfulHit)
                {
                    switch (propertyType)
                    {
                        case GameplayCommon.PropertyTypes.DAMAGE:
                            if (outputInfo.ElementOutputType == PropertyController.ElementOutputTypes.DRAIN)
                            {
                                CalloutInfo elementResistCalloutInfo = new CalloutInfo();
                                elementResistCalloutInfo.InfoType = InfoTypes.DRAIN;
                                elementResistCalloutInfo.PropertyID = outputInfo.Data.ID;
                                elementResistCalloutInfo.PropertyData = outputInfo.Data;
                                // A drain shows two entries: the element and absorb icons with the
                                // localized drained text, then the absolute amount.
                                elementResistCalloutInfo.CalloutText = GetElementalDamageIcon(outputInfo) + ' ' + LocalizationManager.Instance.Localize(DRAINED_CALLOUT);
                                calloutInfo.InfoType = InfoTypes.DRAIN;
                                calloutInfo.CalloutText = Mathf.Abs(outputInfo.OutputValue).ToString();
                                calloutInfo.QuickCallout = true;
                                calloutInfos.Add(elementResistCalloutInfo);
                                calloutInfos.Add(calloutInfo);
                            }
                            else
                            {
                                calloutInfo.InfoType = InfoTypes.DAMAGE;
                                calloutInfo.CriticalHit = outputInfo.CriticalHit;
                                calloutInfo.Dodged = outputInfo.Dodged;
                                // The main number leaves out the affinity and elemental parts,
                                // which get their own bonus entries. Example: base -100, critical
                                // -50, affinity -20 and elemental -10 give "150", then " +20 "
                                // with the bonus text, then the element icon with " +10 " and the
                                // bonus text.
                                calloutInfo.CalloutText = Mathf.Abs(outputInfo.BaseOutput + outputInfo.CriticalOutput).ToString();
                                calloutInfos.Add(calloutInfo);

                                // Only a negative part adds a bonus entry, so a zero or positive
                                // affinity adds nothing.
                                if (outputInfo.AffinityOutput < 0)
                                {
                                    CalloutInfo affinityDamageCalloutInfo = new CalloutInfo();
                                    // The prefix joined to the lowercased affinity type name forms
                                    // the suffix of the card icon path used in ShowCalloutInfo.
                                    affinityDamageCalloutInfo.IconString = "attack_" + outputInfo.Controller.Ability.AbilityBase.GetAbilityData().AffinityType.ToString().ToLower();
                                    affinityDamageCalloutInfo.InfoType = InfoTypes.AFFINITY_DAMAGE;
                                    // This appends to the empty default, so the text begins with a
                                    // space before the plus sign.
                                    affinityDamageCalloutInfo.CalloutText += " +" + Mathf.Abs(outputInfo.AffinityOutput) + " " + LocalizationManager.Instance.Localize(BONUS_CALLOUT);
                                    affinityDamageCalloutInfo.PropertyID = outputInfo.Data.ID;
                                    affinityDamageCalloutInfo.PropertyData = outputInfo.Data;
                                    affinityDamageCalloutInfo.QuickCallout = true;
                                    calloutInfos.Add(affinityDamageCalloutInfo);
                                }

                                if (outputInfo.ElementalOutput < 0)
                                {
                                    CalloutInfo elementalDamageCalloutInfo = new CalloutInfo();
                                    elementalDamageCalloutInfo.InfoType = InfoTypes.ELEMENTAL_DAMAGE;
                                    // GetElementalDamageIcon returns an empty string unless the
                                    // element output is drain, weakness or null, so for other
                                    // outputs this text starts with a space.
                                    elementalDamageCalloutInfo.CalloutText = GetElementalDamageIcon(outputInfo) + " +" + Mathf.Abs(outputInfo.ElementalOutput) + " " + LocalizationManager.Instance.Localize(BONUS_CALLOUT);
                                    elementalDamageCalloutInfo.PropertyID = outputInfo.Data.ID;
                                    elementalDamageCalloutInfo.PropertyData = outputInfo.Data;
                                    elementalDamageCalloutInfo.QuickCallout = true;
                                    calloutInfos.Add(elementalDamageCalloutInfo);
                                }
                            }
                            break;
                        case GameplayCommon.PropertyTypes.AILMENT:
                            calloutInfo.InfoType = InfoTypes.AILMENT;
                            // The re-typed AILMENT value is passed in, so GetCalloutText takes its
                            // ailment branch even though Data.PropertyType is MODIFY.
                            calloutInfo.CalloutText = GetCalloutText(outputInfo, propertyType);
                            calloutInfos.Add(calloutInfo);

                            // Only hp ailments add the numeric amount; other ailments show just
                            // the icon and name.
                            if (outputInfo.Data.TID == "hp")
                            {
                                CalloutInfo value = new CalloutInfo();
                                value.InfoType = InfoTypes.AILMENT;
                                value.PropertyID = outputInfo.Data.ID;
                                value.PropertyData = outputInfo.Data;
                                value.QuickCallout = true;
                                value.CalloutText = Mathf.Abs(outputInfo.OutputValue).ToString();
                                calloutInfos.Add(value);
                            }

                            break;
                        case GameplayCommon.PropertyTypes.BUFF:
                            calloutInfo.InfoType = InfoTypes.BUFF;
                            // No type is passed, so GetCalloutText falls back to
                            // Data.PropertyType, and the sign of OutputValue chooses the buff or
                            // debuff modifier icon.
                            calloutInfo.CalloutText = GetCalloutText(outputInfo);
                            calloutInfos.Add(calloutInfo);
                            break;
                        case GameplayCommon.PropertyTypes.DEBUFF:
                            calloutInfo.InfoType = InfoTypes.DEBUFF;
                            calloutInfo.CalloutText = GetCalloutText(outputInfo);
                            calloutInfos.Add(calloutInfo);
                            break;
                        case GameplayCommon.PropertyTypes.HEAL:
                            // The descriptive heal entry carries PropertyID but not PropertyData,
                            // and it is added before the numeric entry.
                            CalloutInfo healInfo = new CalloutInfo();
                            healInfo.InfoType = InfoTypes.HEAL;
                            healInfo.PropertyID = outputInfo.Data.ID;
                            healInfo.CalloutText = GetCalloutText(outputInfo, propertyType);
                            calloutInfo.InfoType = InfoTypes.HEAL;
                            calloutInfo.QuickCallout = true;
                            calloutInfo.CalloutText = Mathf.Abs(outputInfo.OutputValue).ToString();
                            calloutInfos.Add(healInfo);
                            calloutInfos.Add(calloutInfo);
                            break;
                        case GameplayCommon.PropertyTypes.SHIELD:
                            // Follows the same two-entry pattern as HEAL, taking the shield text
                            // from the shield branch of GetCalloutText.
                            CalloutInfo shieldInfo = new CalloutInfo();
                            shieldInfo.InfoType = InfoTypes.SHIELD;
                            shieldInfo.PropertyID = outputInfo.Data.ID;
                            shieldInfo.CalloutText = GetCalloutText(outputInfo);
                            calloutInfo.InfoType = InfoTypes.SHIELD;
                            calloutInfo.QuickCallout = true;
                            calloutInfo.CalloutText = Mathf.Abs(outputInfo.OutputValue).ToString();
                            calloutInfos.Add(shieldInfo);
                            calloutInfos.Add(calloutInfo);
                            break;

                    }
                }
                else if (outputInfo.ElementOutputType == PropertyController.ElementOutputTypes.NULL)
                {
                    // An elementally nullified miss shows the element and nullify icons with the
                    // nullified text, followed by a "0" entry. GetElementalDamageIcon reads
                    // Data.PropertyType, so a property that is not damage gets no icons here.
                    CalloutInfo elementNullifyCalloutInfo = new CalloutInfo();
                    elementNullifyCalloutInfo.InfoType = InfoTypes.NULLIFY;
                    elementNullifyCalloutInfo.CalloutText = GetElementalDamageIcon(outputInfo) + ' ' + LocalizationManager.Instance.Localize(NULLIFIED_CALLOUT);
                    calloutInfo.InfoType = InfoTypes.NULLIFY;
                    calloutInfo.CalloutText = '0'.ToString();
                    calloutInfos.Add(elementNullifyCalloutInfo);
                    calloutInfos.Add(calloutInfo);
                }
                else if (outputInfo.Resisted)
                {
                    // With iconOnly set, GetCalloutText returns only the family icon plus a space,
                    // and the resisted text follows directly after it.
                    calloutInfo.InfoType = InfoTypes.RESIST;
                    calloutInfo.CalloutText = GetCalloutText(outputInfo, true) + LocalizationManager.Instance.Localize(RESISTED_CALLOUT);
                    calloutInfos.Add(calloutInfo);
                }
                else if (outputInfo.Data.PropertyType == GameplayCommon.PropertyTypes.DAMAGE)
                {
                    // This reads Data.PropertyType rather than the re-typed local value, so a
                    // missed hp MODIFY never reaches this branch.
                    calloutInfo.InfoType = InfoTypes.DODGE;
                    calloutInfo.CalloutText = LocalizationManager.Instance.Localize(DODGE_CALLOUT);
                    calloutInfos.Add(calloutInfo);
                }

                // Only a successful damage hit that is not a drain reaches this point with
                // InfoType DAMAGE. An ability has a single range type, so at most one of the two
                // checks below matches.
                if (calloutInfo.InfoType == InfoTypes.DAMAGE)
                {
                    if (outputInfo.Controller.Ability.AbilityRangeType == GameplayCommon.RangeTypes.MELEE && outputInfo.Target.MeleeDamageReduction.GetValue() > 0)
                    {
                        CalloutInfo elementNullifyCalloutInfo = new CalloutInfo();
                        elementNullifyCalloutInfo.PropertyID = outputInfo.Data.ID;
                        elementNullifyCalloutInfo.PropertyData = outputInfo.Data;
                        elementNullifyCalloutInfo.CalloutText = GetIconByFamily(MELEE_REDUCTION) + LocalizationManager.Instance.Localize(NULLIFIED_CALLOUT);
                        // Inserted at the front so the reduction notice comes before the number.
                        // The new entry keeps the default NONE type, so ShowCalloutInfo shows it
                        // with CommonText.
                        calloutInfos.Insert(0, elementNullifyCalloutInfo);
                        // calloutInfo is already in the list, so this re-types that listed entry.
                        // The number then shows with the CommonText prefab and the dodge sound
                        // instead of StatusText, and no critical or dodge object is spawned for
                        // it.
                        calloutInfo.InfoType = InfoTypes.NULLIFY;
                    }

                    if (outputInfo.Controller.Ability.AbilityRangeType == GameplayCommon.RangeTypes.RANGED && outputInfo.Target.RangedDamageReduction.GetValue() > 0)
                    {
                        CalloutInfo elementNullifyCalloutInfo = new CalloutInfo();
                        elementNullifyCalloutInfo.PropertyID = outputInfo.Data.ID;
                        elementNullifyCalloutInfo.PropertyData = outputInfo.Data;
                        elementNullifyCalloutInfo.CalloutText = GetIconByFamily(RANGED_REDUCTION) + LocalizationManager.Instance.Localize(NULLIFIED_CALLOUT);
                        calloutInfos.Insert(0, elementNullifyCalloutInfo);
                        calloutInfo.InfoType = InfoTypes.NULLIFY;
                    }
                }

                return calloutInfos;
            }
        }

        /// <summary>
        /// Moves the callout only when its actor has moved more than 0.05 units since the previous
        /// frame, projecting the actor's top position onto the UI plane again.
        /// </summary>
        private void Update()
        {
            if(TargetActor != null)
            {
                // The zero check skips the first frame after TargetActor is set, because no
                // previous position exists yet. Any frame whose recorded position is exactly the
                // origin is skipped in the same way.
                if (PreviousActorPosition != Vector3.zero && Vector3.Distance(PreviousActorPosition, TargetActor.ActorTopPosition) > 0.05f)
                {
                    Vector3 calloutPos = ActorPositionToCalloutPosition(WindowsManager.Instance.SuperCamToUICam(TargetActor.ActorTopPosition));
                    transform.position = calloutPos;
                }
                PreviousActorPosition = TargetActor.ActorTopPosition;
            }
        }

        /// <summary>
        /// Enables the animator and runs TriggerWithCallback as a coroutine on this component, so
        /// the callback depends on this object staying active. The null guard lets callers leave
        /// out onComplete.
        /// </summary>
        private void PlayAnimation(string trigger, System.Action onComplete = null)
        {
            TextAnimator.enabled = true;
            StartCoroutine(TextAnimator.TriggerWithCallback(trigger, () =>
            {
                if (onComplete != null)
                    onComplete();
            }));
        }

        /// <summary>
        /// A null hazard is ignored. Otherwise the child hazard callout receives the data and is
        /// activated, with no animation or destruction here.
        /// </summary>
        public void DisplayHazard(HazardController hazard)
        {
            if (hazard == null)
                return;
            HazardCallout.SetHazardInfo(hazard);
            HazardCallout.gameObject.SetActive(true);
        }

        /// <summary>
        /// Loads the callout prefabs ahead of use, reads the damage block constant when game data
        /// is available, then fills the icon dictionary. Each lookup checks for missing data and
        /// keeps the default instead of failing.
        /// </summary>
        public static void PreloadCalloutPrefabs()
        {
            UIManager.LoadPrefab("UI/Hud/Callouts/StatusText", false, true, AssetStorage.TEMPORARY);
            UIManager.LoadPrefab("UI/Hud/Callouts/HealText", false, true, AssetStorage.TEMPORARY);
            UIManager.LoadPrefab("UI/Hud/Callouts/CriticalHitText", false, true, AssetStorage.TEMPORARY);
            UIManager.LoadPrefab("UI/Hud/Callouts/DamageText", false, true, AssetStorage.TEMPORARY);
            UIManager.LoadPrefab("UI/Hud/Callouts/CommonText", false, true, AssetStorage.TEMPORARY);
            UIManager.LoadPrefab("UI/Hud/Callouts/BonusText", false, true, AssetStorage.TEMPORARY);
            UIManager.LoadPrefab("UI/Hud/Callouts/WaveStart", false, true, AssetStorage.TEMPORARY);
            UIManager.LoadPrefab("UI/Hud/Callouts/BuffText", false, true, AssetStorage.TEMPORARY);
            UIManager.LoadPrefab("UI/Hud/Callouts/ManaText", false, true, AssetStorage.TEMPORARY);

            if(GamedataManager.Instance != null && GamedataManager.Instance.Gamedata != null 
                && GamedataManager.Instance.Gamedata.Constants != null)
            {
                ConstantData damageBlockData = GamedataManager.Instance.Gamedata.Constants.FindByPK("bat_eva_mit");

                if(damageBlockData != null)
                {
                    int damageBlock = -1;
                    // A failed parse or a value of zero or below leaves DamageBlock unchanged.
                    if(int.TryParse(damageBlockData.Value, out damageBlock))
                    {
                        if (damageBlock > 0)
                            DamageBlock = 100 - damageBlock;
                    }
                }
            }

            PreloadIconIndexDictionary();
        }

        /// <summary>
        /// Adds each sprite name once, so a repeated name keeps the id of its first occurrence. If
        /// the asset cannot be loaded the dictionary stays empty, and GetCalloutText tries the load
        /// again later.
        /// </summary>
        private static void PreloadIconIndexDictionary()
        {
            var icons = Resources.Load<TMP_SpriteAsset>("Sprites/icons_callout_bonus");
            if (icons == null)
                return;
            for (int i = 0; i < icons.spriteInfoList.Count; i++)
            {
                if (!IconBonusIndexDict.ContainsKey(icons.spriteInfoList[i].name))
                    IconBonusIndexDict.Add(icons.spriteInfoList[i].name, (icons.spriteInfoList[i].id));
            }
        }

        /// <summary>
        /// Converts to screen space and back, keeping the on-screen x and y while fixing z at the
        /// canvas plane distance. The first assignment is overwritten before use.
        /// </summary>
        private static Vector3 ActorPositionToCalloutPosition(Vector3 actorTopPosition)
        {
            Vector3 position = actorTopPosition;
            Vector3 screenPosition = WindowsManager.Instance.GetUICamera().WorldToScreenPoint(actorTopPosition);
            screenPosition.z = WindowsManager.Instance.GetPlaneDistance();
            position = WindowsManager.Instance.GetUICamera().ScreenToWorldPoint(screenPosition);

            return position;
        }
        /// <summary>
        /// Spawns a named prefab from the callouts folder, localizes the given text into it, and
        /// after the "Play" animation destroys it and calls onComplete. A zero position keeps the
        /// prefab's own placement.
        /// </summary>
        public static CalloutController ShowText(string prefab, Vector3 position = default(Vector3), int offset = 0, string text = null,
            System.Action onComplete = null)
        {
            GameObject calloutObject = UIManager.LoadPrefab("UI/Hud/Callouts/" + prefab, true, true, AssetStorage.TEMPORARY);
            WindowsManager.Instance.AddToCanvas(calloutObject, UILayer.SCREEN);
            // Vector3.zero doubles as "no position", so a callout cannot be placed at the exact
            // world origin this way.
            if (position != default(Vector3))
            {
                // The offset stacks callouts upward by whole prefab heights. Example: height 40,
                // offset 2 and scale factor 1 give 40 * 2 * 1 / 1.25 = 64 screen pixels.
                if (offset > 0)
                {
                    float pixelOffset = calloutObject.GetComponent<RectTransform>().rect.height * offset;
                    Vector3 offsetVector = new Vector3(0, pixelOffset * WindowsManager.Instance.GetScaleFactor() / 1.25f);
                    Vector3 screenPosition = WindowsManager.Instance.GetUICamera().WorldToScreenPoint(position) + offsetVector;
                    screenPosition.z = WindowsManager.Instance.GetPlaneDistance();
                    position = WindowsManager.Instance.GetUICamera().ScreenToWorldPoint(screenPosition);
                }
                calloutObject.transform.position = position;
            }

            CalloutController calloutController = calloutObject.GetComponent<CalloutController>();
            if (text != null && calloutController.DynamicText != null)
                calloutController.DynamicText.text = LocalizationManager.Instance.Localize(text);
            calloutController.PlayAnimation("Play", () =>
            {
                // Object.Destroy is deferred to the end of the frame, so the object is first moved
                // far off-screen to hide it at once.
                calloutObject.transform.position = new Vector3(99999, 99999, 0);
                Destroy(calloutObject);
                if (onComplete != null)
                    onComplete();
            });
            return calloutController;
        }

        /// <summary>
        /// Shows one CalloutInfo over targetActor and returns its controller, or returns null when
        /// the battle check blocks it.
        /// </summary>
        public static CalloutController ShowCalloutInfo(CalloutInfo calloutInfo, ActorController targetActor)
        {
            CalloutController calloutController = null;
            // Blocks only when a BattleManager exists, its state is not RUNNING and its phase is
            // not FIGHT. Either condition being true lets the callout through, and with no
            // BattleManager every callout is shown.
            if(BattleManager.Instance != null && BattleManager.Instance.BattleState != BattleManager.BattleStates.RUNNING && BattleManager.Instance.BattlePhase != BattleManager.BattlePhases.FIGHT)
            {
                return calloutController;
            }

            switch (calloutInfo.InfoType)
            {
                case CalloutInfo.InfoTypes.HEAL:
                case CalloutInfo.InfoTypes.DRAIN:
                case CalloutInfo.InfoTypes.SHIELD:
                    // HEAL, DRAIN and SHIELD share the HealText prefab.
                    calloutController = UIManager.LoadPrefab("UI/Hud/Callouts/HealText", true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    break;
                case CalloutInfo.InfoTypes.BUFF:
                    calloutController = UIManager.LoadPrefab("UI/Hud/Callouts/BuffText", true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    break;
                case CalloutInfo.InfoTypes.AFFINITY_DAMAGE:
                    calloutController = UIManager.LoadPrefab("UI/Hud/Callouts/BonusText", true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    if (calloutController.DynamicIcon != null)
                    {
                        // The IconString set by ConvertOutputInfoToCalloutInfo completes the path,
                        // giving icon_attack_ followed by the lowercased affinity.
                        Sprite icon = UIManager.LoadSprite("UI/CommonIcons/Card/icon_" + calloutInfo.IconString, false, AssetStorage.TEMPORARY);
                        calloutController.DynamicIcon.sprite = icon;
                    }
                    break;
                case CalloutInfo.InfoTypes.AILMENT:
                case CalloutInfo.InfoTypes.DEBUFF:
                case CalloutInfo.InfoTypes.ELEMENTAL_DAMAGE:
                    calloutController = UIManager.LoadPrefab("UI/Hud/Callouts/StatusText", true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    break;
                case CalloutInfo.InfoTypes.DAMAGE:
                    // Critical and dodged hits spawn an extra animated object with its own sound
                    // before the ordinary number callout is created below, so both appear.
                    if (calloutInfo.CriticalHit)
                    {
                        GameObject critObject = UIManager.LoadPrefab("UI/Hud/Callouts/CriticalHitText", true, true, AssetStorage.TEMPORARY);
                        BELNEZA.Keystone.UI.WindowsManager.Instance.AddToCanvas(critObject, BELNEZA.Keystone.UI.UILayer.SCREEN);
                        critObject.transform.position = BELNEZA.Keystone.UI.WindowsManager.Instance.SuperCamToUICam(targetActor.ActorTopPosition);
                        CalloutController crit = critObject.GetComponent<CalloutController>();
                        
                        crit.Info = new CalloutInfo { InfoType = CalloutInfo.InfoTypes.CRITICAL };
                        if (crit != null)
                        {
                            AudioManager.Instance.PlayFromAudioBank("battle_critical");
                            crit.PlayAnimation("Play", () =>
                            {
                                critObject.transform.position = new Vector3(99999, 99999, 0);
                                Destroy(critObject);
                            });
                        }
                    }
                    else if (calloutInfo.Dodged)
                    {
                        GameObject dodgeObject = UIManager.LoadPrefab("UI/Hud/Callouts/DodgeText", true, true, AssetStorage.TEMPORARY);
                        BELNEZA.Keystone.UI.WindowsManager.Instance.AddToCanvas(dodgeObject, BELNEZA.Keystone.UI.UILayer.SCREEN);
                        dodgeObject.transform.position = BELNEZA.Keystone.UI.WindowsManager.Instance.SuperCamToUICam(targetActor.ActorTopPosition);
                        CalloutController dodge = dodgeObject.GetComponent<CalloutController>();
                        dodge.Info = new CalloutInfo { InfoType = CalloutInfo.InfoTypes.DODGE };
                        if (dodge != null)
                        {
                            AudioManager.Instance.PlayFromAudioBank("battle_dodge");
                            dodge.PlayAnimation("Play", () =>
                            {
                                dodgeObject.transform.position = new Vector3(99999, 99999, 0);
                                Destroy(dodgeObject);
                            });
                        }
                    }
                    // Dodged damage shows its number with CommonText; all other damage uses
                    // StatusText.
                    string prefab = calloutInfo.Dodged ? "UI/Hud/Callouts/CommonText" : "UI/Hud/Callouts/StatusText";
                    calloutController = UIManager.LoadPrefab(prefab, true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    break;
                case CalloutInfo.InfoTypes.MANA:
                    calloutController = UIManager.LoadPrefab("UI/Hud/Callouts/ManaText", true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    // Wraps the existing text, here the amount, in the mana icon and the localized
                    // mana text. The lookup indexes "mana" directly, so IconBonusIndexDict must
                    // contain that key.
                    calloutInfo.CalloutText = GetCalloutText(calloutInfo);
                    break;
                case CalloutInfo.InfoTypes.RESIST:
                    calloutController = UIManager.LoadPrefab("UI/Hud/Callouts/CommonText", true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    AudioManager.Instance.PlayFromAudioBank("battle_dodge");
                    break;
                case CalloutInfo.InfoTypes.NULLIFY:
                    calloutController = UIManager.LoadPrefab("UI/Hud/Callouts/CommonText", true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    AudioManager.Instance.PlayFromAudioBank("battle_dodge");
                    break;
                case CalloutInfo.InfoTypes.DODGE:
                    calloutController = UIManager.LoadPrefab("UI/Hud/Callouts/CommonText", true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    AudioManager.Instance.PlayFromAudioBank("battle_dodge");
                    break;
                default:
                    calloutController = UIManager.LoadPrefab("UI/Hud/Callouts/CommonText", true, true, AssetStorage.TEMPORARY).GetComponent<CalloutController>();
                    break;
            }

            // GetComponent returns null when the loaded prefab has no CalloutController.
            if (calloutController == null)
                return calloutController;

            calloutController.TargetActor = targetActor;
            if (calloutController.DynamicText != null)
                calloutController.DynamicText.text = calloutInfo.CalloutText;
            
            RectTransform rectTransform = calloutController.GetComponent<RectTransform>();
            // Without a RectTransform the callout is returned with its text set, but it is never
            // added to the canvas, placed or animated.
            if (rectTransform == null)
                return calloutController;

            WindowsManager.Instance.AddToCanvas(calloutController.gameObject, UILayer.SCREEN);
            // The actor's top position is mapped through SuperCamToUICam and then onto the canvas
            // plane; Update repeats this mapping when the actor moves.
            calloutController.transform.position = ActorPositionToCalloutPosition(WindowsManager.Instance.SuperCamToUICam(targetActor.ActorTopPosition));
            
            calloutController.PlayAnimation("Play", () =>
            {
                calloutController.transform.position = new Vector3(99999, 99999, 0);
                Destroy(calloutController.gameObject);
            });

            return calloutController;
        }

        /// <summary>
        /// Returns a TMP sprite tag for a known sprite name, or an empty string so callers can
        /// concatenate the result without checking it.
        /// </summary>
        private static string GetIconByFamily(string familyID)
        {
            if (IconBonusIndexDict.ContainsKey(familyID))
            {
                return "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[familyID] + ">";
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the element icon followed by the drain, weakness or null icon, for damage
        /// properties only. A missing key, a property that is not damage, or any other element
        /// output type gives an empty string.
        /// </summary>
        private static string GetElementalDamageIcon(OutputData outputInfo)
        {
            string iconString = string.Empty;
            if (outputInfo.Data.PropertyType == GameplayCommon.PropertyTypes.DAMAGE)
            {
                string key = outputInfo.Controller.Ability.AbilityBase.GetAbilityData().ElementType.ToString().ToLower();
                if (!IconBonusIndexDict.ContainsKey(key))
                    return string.Empty;

                if (outputInfo.ElementOutputType == PropertyController.ElementOutputTypes.DRAIN)
                {
                    if (!IconBonusIndexDict.ContainsKey(ABSORB)) return string.Empty;

                    iconString = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[key] + ">" +
                        "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[ABSORB] + ">";
                }
                else if (outputInfo.ElementOutputType == PropertyController.ElementOutputTypes.WEAKNESS)
                {
                    if (!IconBonusIndexDict.ContainsKey(BUFF)) return string.Empty;

                    iconString = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[key] + ">" +
                        "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[BUFF] + ">";
                }
                else if (outputInfo.ElementOutputType == PropertyController.ElementOutputTypes.NULL)
                {
                    if (!IconBonusIndexDict.ContainsKey(NULLIFY)) return string.Empty;

                    iconString = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[key] + ">" +
                        "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[NULLIFY] + ">";
                }
            }
            return iconString;
        }

        /// <summary>
        /// Passes PropertyTypes.NULL as a marker, so the main overload falls back to
        /// Data.PropertyType.
        /// </summary>
        private static string GetCalloutText(OutputData outputInfo, bool iconOnly = false)
        {
            return GetCalloutText(outputInfo, GameplayCommon.PropertyTypes.NULL, iconOnly);
        }

        /// <summary>
        /// Returns an empty string when there is no family, no Callout value, or the value "hide",
        /// and returns just the localized name for "textonly". Otherwise Callout must be a sprite
        /// name, and the property type chooses the text: the friendly name for buff, debuff and
        /// ailment, or the fixed healed or shield text. Example: a buff with OutputValue 5 and
        /// ShowModifierIcon gives the family sprite, the "buff" sprite, a space and the name.
        /// </summary>
        private static string GetCalloutText(OutputData outputInfo, GameplayCommon.PropertyTypes ptype, bool iconOnly = false)
        {
            if (string.IsNullOrEmpty(outputInfo.Data.Family) || outputInfo.Data.GetFamilyData() == null)
                return string.Empty;

            FamilyData familyData = outputInfo.Data.GetFamilyData();
            if (string.IsNullOrEmpty(familyData.Callout))
                return string.Empty;

            if (familyData.Callout == HIDE_CALLOUT)
            {
                return string.Empty;
            }
            // Loads the sprite asset again when the dictionary is empty, which is the case when
            // PreloadCalloutPrefabs has not run.
            if (IconBonusIndexDict == null || IconBonusIndexDict.Count == 0 ||
                IconBonusIndexDict == null || IconBonusIndexDict.Count == 0)
                PreloadIconIndexDictionary();

            if (familyData.Callout == TEXT_ONLY_CALLOUT)
            {
                return LocalizationManager.Instance.Localize(familyData.FriendlyName);
            }

            if (!IconBonusIndexDict.ContainsKey(familyData.Callout) || !IconBonusIndexDict.ContainsKey(familyData.Callout))
                return string.Empty;

            string icon = string.Empty;
            string text = string.Empty;
            if (ptype == GameplayCommon.PropertyTypes.NULL)
                ptype = outputInfo.Data.PropertyType;

            if (ptype == GameplayCommon.PropertyTypes.BUFF || ptype == GameplayCommon.PropertyTypes.DEBUFF)
            {
                // A value of zero counts as debuff. "buff" and "debuff" are indexed directly, so
                // both must be in the dictionary when ShowModifierIcon is set.
                string modifier = (outputInfo.OutputValue > 0 ? BUFF : DEBUFF);

                if (IconBonusIndexDict.ContainsKey(familyData.Callout))
                {
                    if (familyData.ShowModifierIcon)
                    {
                        icon = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[familyData.Callout] + ">" +
                            "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[modifier] + ">";
                        text = LocalizationManager.Instance.Localize(familyData.FriendlyName);
                    }
                    else
                    {
                        icon = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[familyData.Callout] + ">";
                        text = LocalizationManager.Instance.Localize(familyData.FriendlyName);
                    }
                }
            }
            else if (ptype == GameplayCommon.PropertyTypes.AILMENT)
            {
                if (IconBonusIndexDict.ContainsKey(familyData.Callout))
                {
                    icon = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[familyData.Callout] + ">";
                    text = LocalizationManager.Instance.Localize(familyData.FriendlyName);
                }
            }
            else if (ptype == GameplayCommon.PropertyTypes.HEAL)
            {
                if (IconBonusIndexDict.ContainsKey(familyData.Callout))
                {
                    icon = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[familyData.Callout] + ">";
                    text = LocalizationManager.Instance.Localize(HEALED_CALLOUT);
                }
            }
            else if (ptype == GameplayCommon.PropertyTypes.SHIELD)
            {
                if (IconBonusIndexDict.ContainsKey(familyData.Callout))
                {
                    icon = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[familyData.Callout] + ">";
                    text = LocalizationManager.Instance.Localize(SHIELD_CALLOUT);
                }

            }

            // Types without a branch, such as DAMAGE, leave both icon and text empty, so either
            // return gives just a space.
            if (iconOnly)
                return icon + " ";

            return icon + ' ' + text;
        }

        /// <summary>
        /// Only MANA has a case; every other type gives an empty string.
        /// </summary>
        private static string GetCalloutText(CalloutInfo calloutInfo)
        {
            string calloutText = string.Empty;
            switch (calloutInfo.InfoType)
            {
                case CalloutInfo.InfoTypes.MANA:
                    calloutText = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict["mana"] + ">" + calloutInfo.CalloutText + LocalizationManager.Instance.Localize(MANA_CALLOUT);
                    break;
            }
            return calloutText;
        }

        /// <summary>
        /// Builds an optional family sprite, then the value, then the localized text, with no
        /// spaces added between them. Example: family "mana" and value "10" give the mana sprite
        /// tag, "10", and the localized text.
        /// </summary>
        public static string GetCalloutText(string family, string locID, string value = "")
        {
            string icon = string.Empty;
            if(IconBonusIndexDict.ContainsKey(family))
            {
                icon = "<sprite=\"icons_callout_bonus\" index=" + IconBonusIndexDict[family] + ">";
            }
            return icon + value + LocalizationManager.Instance.Localize(locID);
        }
    }
}
