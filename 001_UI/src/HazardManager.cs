/*
 * Keeps a battle's hazard entries, built from string IDs looked up in gamedata, and applies them
 * to actors and to damage and other values during play. Init resolves the IDs and splits them into
 * two lists: PROPERTY, ADD_STAT and ADDMULT_STAT entries become abilities, which
 * AddPassiveAbilities attaches to actors once, and every other type becomes a hazard that the
 * _ProcessHazards overloads consult whenever a value is computed. The static wrappers go through
 * the Instance set in Awake and return the input unchanged when there is no instance or a needed
 * argument is null. Static helpers also build localized rich-text titles and icon sprites for
 * hazard IDs, caching callout sprite indices in a shared dictionary.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using BELNEZA;
using Debug = BELNEZA.Debug;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;

public class HazardManager : MonoBehaviour
{
    /// <summary>
    /// Maps a sprite name in the icons_callout_bonus TMP sprite asset to its sprite id, so titles
    /// can embed a sprite tag by index; it is static and shared by every caller and is filled by
    /// PreloadIconIndexDictionary.
    /// </summary>
    public static Dictionary<string,int> IconBonusIndexDict = new Dictionary<string,int>();

    #region MEMBERS
    private bool _debugWindowOpen = false;

    /// <summary>
    /// Placeholders that localized hazard names may contain; the title builders replace them with
    /// the icon and family text, the property duration and the formatted mod value.
    /// </summary>
    private const string ICON_TAG = "<icon>";
    private const string MOD_TAG = "<mod>";
    private const string DURATION_TAG = "<dur>";

    /// <summary>
    /// The mod value is put into one of these templates first and the result then replaces
    /// &lt;mod&gt; in the title, so a ModValue of 15 becomes "&lt;color=green&gt;15&lt;/color&gt;".
    /// </summary>
    private const string RED_MOD = "<color=red><mod></color>";
    private const string GREEN_MOD = "<color=green><mod></color>";

    /// <summary>
    /// Entries of type PROPERTY, ADD_STAT and ADDMULT_STAT; they are applied per actor by
    /// AddPassiveAbilities and never checked by _ProcessHazards.
    /// </summary>
    private List<HazardController> _abilities = new List<HazardController>();
    /// <summary>
    /// Every other hazard type; these are consulted by the _ProcessHazards overloads, ticked by
    /// _CountHazardDurations and listed by _GetActiveConsumables.
    /// </summary>
    private List<HazardController> _hazards = new List<HazardController>();

    /// <summary>
    /// IDs from every Init call are appended here, and each Init parses the whole accumulated list
    /// again, so a second call creates new controllers for the earlier IDs too.
    /// </summary>
    private List<string> _hazardIds = new List<string>();
    #endregion

    #region PROPERTIES
    public static HazardManager Instance { get; private set; }
    /// <summary>
    /// The first controller Init creates in list order, whichever list it lands in; once set, later
    /// Init calls leave it unchanged.
    /// </summary>
    public HazardController FirstHazard { get; private set; }

    public List<HazardController> Hazards => _hazards;
    #endregion

    #region UNITY_METHODS
    public void Awake()
    {
        // Each Awake overwrites Instance, so the static accessors use the most recently awakened
        // manager.
        Instance = this;
    }
    #endregion

    #region PRIVATE_METHODS

    /// <summary>
    /// Reads the name and id of every sprite in the asset; names already present are skipped, so a
    /// duplicate name keeps its first id. When the asset fails to load the dictionary stays empty,
    /// and the next GetHazardLocalizedTitles call tries again.
    /// </summary>
    private static void PreloadIconIndexDictionary()
    {
        var calloutSprites = Resources.Load<TMPro.TMP_SpriteAsset>("Sprites/icons_callout_bonus");
        if (calloutSprites == null)
        {
            Debug.LogError("Sprite Prefab: \"icons_callout_bonus\"  is null!");
            return;
        }
        for (int i = 0; i<calloutSprites.spriteInfoList.Count; i++)
        {
            if (!IconBonusIndexDict.ContainsKey(calloutSprites.spriteInfoList[i].name))
            {
                IconBonusIndexDict.Add(calloutSprites.spriteInfoList[i].name, calloutSprites.spriteInfoList[i].id);
            }
        }
    }

    /// <summary>
    /// Returns one title per ID that ParseHazardDatas resolves; unknown IDs are dropped, so the
    /// result can be shorter than the input and its indices need not line up with it. The color
    /// flag chooses colored or plain mod text.
    /// </summary>
    public static List<string> GetHazardLocalizedTitles(List<string> hazardStrings, bool color = true)
    {
        if (IconBonusIndexDict.Count < 1) 
            PreloadIconIndexDictionary();

        List<string> returnList = new List<string>();
        List<HazardData> hazards = ParseHazardDatas(hazardStrings);
        for (int i = 0; i < hazards.Count; i++)
        {
            HazardData hazard = hazards[i];
            if (hazard != null)
            {
                string output = LocalizationManager.Instance.Localize(hazard.FriendlyName);

                string prefabIcon = string.Empty;

                // A prefixed icon name maps to its callout name, for example "element_x" becomes
                // "x"; the sprite tag is only built when that name is in the dictionary.
                string calloutIcon = PropertyIconPrefabToCallout(hazard.Icon);

                if (!string.IsNullOrEmpty(calloutIcon) && 
                    IconBonusIndexDict.ContainsKey(calloutIcon))
                {
                    prefabIcon = $"<sprite=\"icons_callout_bonus\" index={IconBonusIndexDict[calloutIcon]}>";
                }

                // The localized family is appended even when no sprite was found, and it then
                // starts with a space.
                if (!string.IsNullOrEmpty(hazard.Family))
                    prefabIcon += (" " + LocalizationManager.Instance.Localize(hazard.Family));
                    
                output = output.Replace(ICON_TAG, prefabIcon);
                // The duration comes from the Properties table using the hazard's own ID; when no
                // property has that ID the <dur> placeholder stays in the text.
                var p = GamedataManager.Instance.Gamedata.Properties.FindByPK(hazard.ID);
                if (p != null)
                    output = output.Replace(DURATION_TAG, p.Duration.ToString());

                string formattedModText = string.Empty;
                if (color)
                {
                    // Only positive values are green; zero and negative values are shown red.
                    if(hazard.ModValue > 0) 
                        formattedModText = GREEN_MOD.Replace(MOD_TAG, hazard.ModValue.ToString());
                    else 
                        formattedModText = RED_MOD.Replace(MOD_TAG, hazard.ModValue.ToString());
                }
                else
                {
                    formattedModText = hazard.ModValue.ToString();
                    
                }
                output = output.Replace(MOD_TAG, formattedModText);
                returnList.Add(output);
            }
        }
        return returnList;
    }

    /// <summary>
    /// Strips the first matching prefix, checking "element_" before "affinity_"; Replace removes
    /// every occurrence of that prefix, and a name with neither is returned as is.
    /// </summary>
    static string PropertyIconPrefabToCallout(string s)
    {
        if (s.Contains("element_"))
            return s.Replace("element_", string.Empty);

        if (s.Contains("affinity_"))
            return s.Replace("affinity_", string.Empty);

        return s;
    }

    /// <summary>
    /// Builds the same title as GetHazardLocalizedTitles for one controller, or an empty string
    /// when it has no HazardData. It reads IconBonusIndexDict as it stands and does not call
    /// PreloadIconIndexDictionary, so the sprite tag appears only once the dictionary has been
    /// filled.
    /// </summary>
    public static string GetHazardLocalizedTitle(HazardController controller, bool color = true)
    {
        HazardData data = controller.HazardData;
        if (data != null)
        {
            string output = LocalizationManager.Instance.Localize(data.FriendlyName);

            string prefabIcon = string.Empty;
            string calloutIcon = PropertyIconPrefabToCallout(data.Icon);
            if (!string.IsNullOrEmpty(calloutIcon) && IconBonusIndexDict.ContainsKey(calloutIcon))
            {
                prefabIcon = $"<sprite=\"icons_callout_bonus\" index={IconBonusIndexDict[calloutIcon]}>";
            }
            if (!string.IsNullOrEmpty(data.Family))
                prefabIcon += (" " + LocalizationManager.Instance.Localize(data.Family));

            output = output.Replace(ICON_TAG, prefabIcon);

            var p = GamedataManager.Instance.Gamedata.Properties.FindByPK(data.ID);
            if (p != null)
                output = output.Replace(DURATION_TAG, p.Duration.ToString());

            string formattedModText = string.Empty;
            if (color)
            {
                if (data.ModValue > 0)
                    formattedModText = GREEN_MOD.Replace(MOD_TAG, data.ModValue.ToString());
                else
                    formattedModText = RED_MOD.Replace(MOD_TAG, data.ModValue.ToString());
            }
            else
            {
                formattedModText = data.ModValue.ToString();
            }

            output = output.Replace(MOD_TAG, formattedModText);
            return output;
        }
        return string.Empty;
    }

    /// <summary>
    /// Loads the PropertyIcons prefab named by the hazard's Icon into permanent asset storage and
    /// returns the sprite of its Image; returns null when HazardData, the prefab or the Image is
    /// missing.
    /// </summary>
    public static Sprite GetHazardIcon(HazardController controller)
    {
        HazardData data = controller.HazardData;
        if (data != null)
        {
            GameObject loadedHazardIcon = AssetManager.Instance.LoadAsset($"UI_Bundle/PropertyIcons/{data.Icon}.prefab", AssetManager.AssetStorage.PERMANENT) as GameObject;

            if (loadedHazardIcon != null)
            {
                Image spriteReference = loadedHazardIcon.GetComponent<Image>();
                if (spriteReference != null)
                    return spriteReference.sprite;
            }
        }
        return null;
    }

    /// <summary>
    /// Same lookup as GetHazardIcon for a list of IDs; unresolved IDs, missing prefabs and null
    /// sprites are skipped, so the list can be shorter than the input.
    /// </summary>
    public static List<Sprite> GetHazardIcons(List<string> hazardStrings)
    {
        List<Sprite> returnList = new List<Sprite>();
        List<HazardData> hazards = ParseHazardDatas(hazardStrings);
        for (int i = 0; i < hazards.Count; i++)
        {
            HazardData hazard = hazards[i];
            if (hazard != null)
            {
                GameObject loadedHazardIcon = AssetManager.Instance.LoadAsset($"UI_Bundle/PropertyIcons/{hazard.Icon}.prefab", AssetManager.AssetStorage.PERMANENT) as GameObject;

                if (loadedHazardIcon != null)
                {
                    Image spriteReference = loadedHazardIcon.GetComponent<Image>();
                    if (spriteReference != null && spriteReference.sprite != null)
                        returnList.Add(spriteReference.sprite);
                }
            }
        }
        return returnList;
    }

    /// <summary>
    /// Returns an empty list while the gamedata manager, its gamedata or its hazards table is
    /// missing; IDs not found in the table are skipped, so the result holds no null entries.
    /// </summary>
    public static List<HazardData> ParseHazardDatas(List<string> hazards)
    {
        List<HazardData> returnList = new List<HazardData>();
        if (GamedataManager.Instance == null)
            return returnList;

        if (GamedataManager.Instance.Gamedata == null || GamedataManager.Instance.Gamedata.Hazards == null)
            return returnList;

        for (int i = 0; i < hazards.Count; i++)
        {
            HazardData hazardData = GamedataManager.Instance.Gamedata.Hazards.FindByPK(hazards[i]);
            if (hazardData != null)
            {
                returnList.Add(hazardData);
            }
        }
        return returnList;
    }
    #endregion


    #region PUBLIC_METHODS
    /// <summary>
    /// A null or empty hazard list returns before anything is stored, so consumables passed with it
    /// are ignored as well.
    /// </summary>
    public void Init(List<string> hazardStrings, List<string> consumables = null)
    {
        if (hazardStrings == null || hazardStrings.Count == 0)
            return;

        _hazardIds.AddRange(hazardStrings);
        if (consumables != null)
            _hazardIds.AddRange(consumables);

        var hazards = ParseHazardDatas(_hazardIds);
        for (int i = 0; i<hazards.Count; i++)
        {
            var h = hazards[i];
            if (h != null)
            {
                HazardController hc = new HazardController(h);
                if(FirstHazard == null)
                   FirstHazard = hc;

                // These three types change actors directly and go to the ability list; all other
                // types modify values at runtime and go to the hazard list.
                if (h.HazardType == GameplayCommon.HazardTypes.PROPERTY ||
                    h.HazardType == GameplayCommon.HazardTypes.ADDMULT_STAT ||
                    h.HazardType == GameplayCommon.HazardTypes.ADD_STAT)
                {
                    _abilities.Add(hc);
                }
                else
                {
                    _hazards.Add(hc);
                }
            }
        }
    }

    /// <summary>
    /// For each ability entry and each actor it matches (an empty TagFilter matches every actor,
    /// otherwise OwnerID must equal it), PROPERTY loads the ability named by TargetID onto the
    /// actor, ADD_STAT adds ModValue to the attribute named by TargetID, and ADDMULT_STAT applies
    /// ModValue with the ADDMULT mod type. Nothing records that this ran, so a second call applies
    /// everything again.
    /// </summary>
    public void AddPassiveAbilities(List<ActorController> actors)
    {
        for (int i = 0; i<_abilities.Count; i++)
        {
            HazardController h = _abilities[i];
            if (h == null || h.HazardData == null)
                continue;

            for (int j = 0; j<actors.Count; j++)
            {
                ActorController a = actors[j];
                if (a == null)
                    continue;

                if (string.IsNullOrEmpty(h.HazardData.TagFilter) || a.OwnerID == h.HazardData.TagFilter)
                {
                    if (h.HazardData.HazardType == GameplayCommon.HazardTypes.PROPERTY)
                    {
                        // A stand-alone Ability with only its Id set is enough for
                        // AbilityController.LoadAbility to build the controller for this actor.
                        Ability ability = new Ability();
                        ability.Id = h.HazardData.TargetID;
                        AbilityController surrogateAbility = AbilityController.LoadAbility(a, ability);
                        // When the ability does not load, only this actor is skipped; the loop
                        // moves on to the next actor.
                        if (surrogateAbility == null)
                            continue;

                        // The ability and each of its property controllers are registered with
                        // BattleManager so they receive battle events like the actor's own
                        // abilities.
                        surrogateAbility.RegisterForEvents(BattleManager.Instance);
                        for (int k = 0; k<surrogateAbility.PropertyControllers.Count; k++)
                        {
                            PropertyController p = surrogateAbility.PropertyControllers[k];
                            if (p == null)
                                continue;

                            p.RegisterForEvents(BattleManager.Instance);
                        }

                        a.AbilityControllers.Add(surrogateAbility);
                    }
                    else if (h.HazardData.HazardType == GameplayCommon.HazardTypes.ADD_STAT)
                    {
                        ActorAttributeMappings.AdjustAttributeByID(a, h.HazardData.TargetID, h.HazardData.ModValue, GameplayCommon.ModTypes.ADD);
                    }
                    else
                    {
                        ActorAttributeMappings.AdjustAttributeByID(a, h.HazardData.TargetID, h.HazardData.ModValue, GameplayCommon.ModTypes.ADDMULT);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when Init stored at least one PROPERTY, ADD_STAT or ADDMULT_STAT entry.
    /// </summary>
    public bool HasProperties()
    {
        return _abilities.Count > 0;
    }

    public static HazardController GetFirstHazard()
    {
        if (Instance == null)
            return null;

        return Instance.FirstHazard;
    }

    #endregion



    //* OUTPUTS */
    #region HAZARD_ACCESS_METHODS
    private int _ProcessHazards(int output, ActorController target, AbilityController ability, PropertyController property)
    {
        int originalOutput = output;

        // Each enabled hazard of a matching type passes the current output through IntPercentMod,
        // so two matching hazards apply in turn, the second on the already modified value.
        foreach(var h in _hazards)
        {
            if (h.HazardData == null || !h.Enabled())
                continue;

            // A target with an OwnerID is only affected by hazards whose TagFilter equals it, so
            // an empty TagFilter does not match here as it does in AddPassiveAbilities; a target
            // with no OwnerID is affected by every hazard.
            if (!string.IsNullOrEmpty(target.OwnerID) && (target.OwnerID != h.HazardData.TagFilter))
                continue;

            switch (h.HazardData.HazardType)
            {
                case GameplayCommon.HazardTypes.ALL_DAMAGE:
                    output = GameplayUtility.IntPercentMod(output, (int)h.HazardData.ModValue);
                    break;
                case GameplayCommon.HazardTypes.AFFINITY_DAMAGE:
                    // TargetID must be the name of an AffinityTypes member; Enum.Parse throws
                    // ArgumentException otherwise. The same holds for the class and element cases
                    // below.
                    GameplayCommon.AffinityTypes afType = (GameplayCommon.AffinityTypes)Enum.Parse(typeof(GameplayCommon.AffinityTypes), h.HazardData.TargetID);
                    if (GameplayUtility.GetAbilityAffinityType(ability) == afType)
                    {
                        // NONE never applies a modifier, even when the ability's affinity is also
                        // NONE.
                        if(afType != GameplayCommon.AffinityTypes.NONE)
                            output = GameplayUtility.IntPercentMod(output, (int)h.HazardData.ModValue);
                    }
                    break;
                case GameplayCommon.HazardTypes.CLASS_DAMAGE:
                    GameplayCommon.ClassTypes clType = (GameplayCommon.ClassTypes)Enum.Parse(typeof(GameplayCommon.ClassTypes), h.HazardData.TargetID);
                    if (GameplayUtility.GetAbilityClassType(ability) == clType)
                    {
                        if (clType != GameplayCommon.ClassTypes.NONE)
                            output = GameplayUtility.IntPercentMod(output, (int)h.HazardData.ModValue);
                    }
                    break;
                case GameplayCommon.HazardTypes.ELEMENT_DAMAGE:
                    GameplayCommon.ElementTypes elType = (GameplayCommon.ElementTypes)Enum.Parse(typeof(GameplayCommon.ElementTypes), h.HazardData.TargetID);
                    if (GameplayUtility.GetAbilityElementType(ability) == elType)
                    {
                        if (elType != GameplayCommon.ElementTypes.NONE)
                            output = GameplayUtility.IntPercentMod(output, (int)h.HazardData.ModValue);
                    }
                    break;
                case GameplayCommon.HazardTypes.FAMILY_DAMAGE:
                    // Family hazards compare the property's family class with TargetID; a property
                    // with no family data is left unmodified.
                    FamilyData fam = property.GetFamilyData();
                    if(fam != null)
                    {
                        if(fam.FamilyClass == h.HazardData.TargetID)
                            output = GameplayUtility.IntPercentMod(output, (int)h.HazardData.ModValue);
                    }
                    break;
            }
        }
        return output;
    }

    /// <summary>
    /// Handles a single hazard type and returns at the first enabled, owner-matching hazard of that
    /// type: FILL_MANA, FILL_SPECIAL and CRITICAL_CHANCE return ModValue in place of the input,
    /// while CRITICAL_DAMAGE and INCOMING_DAMAGE return the input after IntPercentMod. Later
    /// hazards of the same type are not applied; a type outside the switch makes the loop go on,
    /// and with no match the input comes back unchanged.
    /// </summary>
    private int _ProcessHazards(int input, ActorController target, GameplayCommon.HazardTypes htype)
    {
        foreach (var h in _hazards)
        {
            if (h.HazardData == null || !h.Enabled())
                continue;

            if (htype != h.HazardData.HazardType)
                continue;

            if (!string.IsNullOrEmpty(target.OwnerID) && (target.OwnerID != h.HazardData.TagFilter))
                continue;

            switch (h.HazardData.HazardType)
            {
                case GameplayCommon.HazardTypes.FILL_MANA:
                    return h.HazardData.ModValue;
                case GameplayCommon.HazardTypes.FILL_SPECIAL:
                    return h.HazardData.ModValue;
                case GameplayCommon.HazardTypes.CRITICAL_CHANCE:
                    return h.HazardData.ModValue;
                case GameplayCommon.HazardTypes.CRITICAL_DAMAGE:
                case GameplayCommon.HazardTypes.INCOMING_DAMAGE:
                    int pcntVal = GameplayUtility.IntPercentMod(input, h.HazardData.ModValue);
                    return pcntVal;
            }
        }
        return input;
    }

    /// <summary>
    /// Returns ModValue as the new duration from the first enabled PROPERTY_DURATION hazard whose
    /// TargetID equals the active property's family class; the owner filter is the same as in the
    /// other overloads, and the input is returned when nothing matches.
    /// </summary>
    public int _ProcessHazards(int input, ActorController target, ActorPropertiesControl.ActiveProperty a)
    {
        foreach (var h in _hazards)
        {
            if (h.HazardData == null || !h.Enabled())
                continue;

            if (!string.IsNullOrEmpty(target.OwnerID) && (target.OwnerID != h.HazardData.TagFilter))
                continue;

            if (h.HazardData.HazardType == GameplayCommon.HazardTypes.PROPERTY_DURATION)
            {
                FamilyData fam = a.Data.GetFamilyData();
                if (fam != null)
                {
                    if (fam.FamilyClass == h.HazardData.TargetID)
                        return h.HazardData.ModValue;
                }
            }
        }
        return input;
    }

    /// <summary>
    /// Ticks every hazard whose TagFilter is empty or equals the target's OwnerID; unlike the
    /// process methods it does not check Enabled.
    /// </summary>
    public void _CountHazardDurations(ActorController target)
    {
        foreach (var h in _hazards)
        {
            if (string.IsNullOrEmpty(h.HazardData.TagFilter) || h.HazardData.TagFilter == target.OwnerID)
            {
                h.Count();
            }
        }
    }
    #endregion

    /// <summary>
    /// Lists enabled hazards that have a HUDDisplay and match the target, each as a new
    /// ActiveProperty keyed to the count from GetRemaining.
    /// </summary>
    public Dictionary<ActorPropertiesControl.ActiveProperty, int> _GetActiveConsumables(ActorController target)
    {
        Dictionary<ActorPropertiesControl.ActiveProperty, int> returnDict = new Dictionary<ActorPropertiesControl.ActiveProperty, int>();
        for(int i = 0; i<_hazards.Count; i++)
        {
            HazardController h = _hazards[i];
            if (h == null)
                continue;

            if (!h.Enabled() || string.IsNullOrEmpty(h.HazardData.HUDDisplay))
                continue;

            if (h.HazardData.TagFilter == target.OwnerID ||  string.IsNullOrEmpty(h.HazardData.TagFilter))
                returnDict.Add(new ActorPropertiesControl.ActiveProperty(h.HazardData.HUDDisplay), h.GetRemaining());
        }
        return returnDict;
    }

    //* STATIC METHODS
    public static int ProcessHazards(int input, ActorController target, AbilityController ability, PropertyController property)
    {
        // Each wrapper returns the input unchanged when there is no Instance or a required
        // argument is null, so callers can always use the returned value.
        if (Instance == null || target == null || ability == null || property == null)
            return input;

        return Instance._ProcessHazards(input, target, ability, property);
    }

    /// <summary>
    /// Looks up one hazard type; see the matching instance overload for which types replace the
    /// input and which scale it.
    /// </summary>
    public static int ProcessHazards(int input, ActorController target, GameplayCommon.HazardTypes htype)
    {
        if (Instance == null || target == null)
            return input;

        return Instance._ProcessHazards(input, target, htype);
    }

    /// <summary>
    /// Gives PROPERTY_DURATION hazards a chance to override the duration of the given active
    /// property.
    /// </summary>
    public static int ProcessHazards(int input, ActorController target, ActorPropertiesControl.ActiveProperty a)
    {
        if (Instance == null || target == null || a == null)
            return input;

        return Instance._ProcessHazards(input, target, a);
    }

    /// <summary>
    /// Does nothing without an Instance or a target.
    /// </summary>
    public static void CountHazardDurations(ActorController target)
    {
        if (Instance == null || target == null)
            return;

        Instance._CountHazardDurations(target);
    }
    #region CONSUMABLES
    /// <summary>
    /// Returns an empty dictionary when no manager exists.
    /// </summary>
    public static Dictionary<ActorPropertiesControl.ActiveProperty, int> GetActiveComsumables(ActorController target)
    {
        if (Instance == null)
          return new Dictionary<ActorPropertiesControl.ActiveProperty, int>();

        return Instance._GetActiveConsumables(target);
    }
    #endregion
}
