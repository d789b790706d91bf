/*
 * Holds one hero's server state as read from JSON and merges later server snapshots into an
 * existing instance. Update and the copy constructor both go through CopyCharacter. It copies
 * scalar fields and list references and merges abilities by Id, so existing Ability objects keep
 * their identity and are refreshed in place. Static factories build player or enemy characters
 * from gamedata by character Id, return null for unknown Ids, and add selected abilities at level
 * 1; enemies then have them rescaled by character level. Stat helpers combine evolution stats from
 * gamedata with equipped gem bonuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GameplayCommon;
using UnityEngine;
using BELNEZA.Keystone;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Model
{
    public class Character
    {
        [JsonProperty("gamedata_id")]
        public string ID;
        [JsonProperty("_id")]
        public string PlayerId;
        [JsonProperty("level"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Level;
        [JsonProperty("evo")]
        public string Evolution; // id in the Evolution gamedata.
        [JsonProperty("xp"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt XP;
        [JsonProperty("atyp")]
        public AffinityTypes AffinityType;
        /// <summary>
        /// Merged by Id in CopyCharacter rather than replaced, so Ability instances survive
        /// updates.
        /// </summary>
        [JsonProperty("abilities")]
        public List<Ability> Abilities;
        /// <summary>
        /// Ability Ids chosen for use; the factories fill it alongside Abilities.
        /// </summary>
        [JsonProperty("sel_abilities")]
        public List<string> Selected;
        [JsonProperty("sel_companions")]
        public List<string> SelectedCompanions;
        [JsonProperty("gems")]
        public List<string> Gems;
        [JsonProperty("skins")]
        public List<string> AvailableSkins;
        [JsonProperty("sel_skin")]
        public string SelectedSkin;
        [JsonProperty("talent_level"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt TalentLevel;
        [JsonProperty("talent_xp"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt TalentXp;
        [JsonProperty("rainbow_used_health"), JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt RainbowUsedHealth;
        /// <summary>
        /// Raw unlock flag from the server; Unlocked combines it with whether the character is a
        /// base character.
        /// </summary>
        [JsonProperty("unlocked")]
        public bool SpecialCharacterUnlocked;

        /// <summary>
        /// Filled and reused by GetUnlockedTalentAbilities; CopyCharacter takes the other
        /// character's list reference.
        /// </summary>
        private List<Ability> UnlockedTalents;

        public Character() { }

        public Character(Character c)
        {
            CopyCharacter(c);
        }

        /// <summary>
        /// Reads false when the character has no gamedata entry and true for base characters
        /// whatever the flag says. The setter writes only the flag, so the Unlocked = c.Unlocked
        /// step in CopyCharacter stores true for any base character.
        /// </summary>
        public bool Unlocked
        {
            get
            {
                CharacterData cd = this.GetCharacterData();
                if (cd == null)
                {
                    return false;
                }
                return cd.IsBaseCharacter() || SpecialCharacterUnlocked;
            }

            set
            {
                SpecialCharacterUnlocked = value;
            }
        }

        public void ReportCharacterAnalytics(int currentLevel, int currentXP, int newLevel, int newXP)
        {
        }

        /// <summary>
        /// Takes the level and experience the server gave this hero after a campaign node.
        /// </summary>
        public void Update(int level, int xp)
        {
            Level = level;
            XP = xp;
        }

        /// <summary>
        /// Merges a newer snapshot into this one. Existing abilities are keyed by Id, so duplicate
        /// Ids in Abilities make Dictionary.Add throw. For each incoming ability, the upgradable
        /// notification is set or cleared, unknown Ids are appended and flagged new, and known ones
        /// are updated in place. Unlike CopyCharacter, this loop expects c.Abilities and its
        /// entries to be non-null.
        /// </summary>
        public void Update(Character c)
        {
            Dictionary<string, Ability> abilityMap = new Dictionary<string, Ability>();
            for (int i = 0; i < Abilities.Count; i++)
            {
                abilityMap.Add(Abilities[i].Id, Abilities[i]);
            }

            for (int i = 0; i < c.Abilities.Count; i++)
            {
                StoreUpgradableAbilityNotification(c.Abilities[i]);

                if (!abilityMap.ContainsKey(c.Abilities[i].Id))
                {
                    this.Abilities.Add(c.Abilities[i]);
                    Events.NotificationsManager.Instance.StoreNewNotification(Events.NotificationType.ABILITIES, c.Abilities[i].Id);
                }
                else
                {
                    abilityMap[c.Abilities[i].Id].Update(c.Abilities[i]);
                }
            }

            // CopyCharacter merges the abilities again; those appended above are already in its
            // map, so they are updated from themselves instead of being added twice.
            CopyCharacter(c);
        }

        /// <summary>
        /// Keeps the ABILITIES_UPGRADABLE notification in step with IsUpgradable, computed on the
        /// incoming ability.
        /// </summary>
        private void StoreUpgradableAbilityNotification(Ability ability)
        {
            if (ability.IsUpgradable())
            {
                Events.NotificationsManager.Instance.StoreNewNotification(Events.NotificationType.ABILITIES_UPGRADABLE, ability.Id);
            }
            else
            {
                Events.NotificationsManager.Instance.RemoveNotification(Events.NotificationType.ABILITIES_UPGRADABLE, ability.Id);
            }
        }

        /// <summary>
        /// Copies all serialized fields from c. Lists other than Abilities are assigned by
        /// reference, so both characters share them afterwards. Abilities are merged instead:
        /// entries with known Ids update the existing Ability, new ones are appended, null entries
        /// are skipped, and abilities missing from c are kept.
        /// </summary>
        private void CopyCharacter(Character c)
        {
            ID = c.ID;
            PlayerId = c.PlayerId;

            // When CharacterManager already holds this character Id, the level follows the account
            // level from UserStat instead of the snapshot's level.
            if (CharacterManager.Instance.HasCharacter(c.ID))
            {
                Level = ClientManager.Instance.UserStat.Level;
            }
            else
            {
                Level = c.Level;
            }

            Evolution = c.Evolution;
            XP = c.XP;
            AffinityType = c.AffinityType;
            Selected = c.Selected;
            SelectedCompanions = c.SelectedCompanions;
            Gems = c.Gems;
            AvailableSkins = c.AvailableSkins;
            SelectedSkin = c.SelectedSkin;
            TalentLevel = c.TalentLevel;
            TalentXp = c.TalentXp;
            UnlockedTalents = c.UnlockedTalents;
            Unlocked = c.Unlocked;
            RainbowUsedHealth = c.RainbowUsedHealth;

            Dictionary<string, Ability> abilityMap = new Dictionary<string, Ability>();
            if (this.Abilities == null)
            {
                this.Abilities = new List<Ability>();
            }
            else
            {
                for (int i = 0; i < Abilities.Count; i++)
                {
                    abilityMap.Add(Abilities[i].Id, Abilities[i]);
                }
            }

            if (c.Abilities != null)
            {
                for (int i = 0; i < c.Abilities.Count; i++)
                {
                    if (c.Abilities[i] == null)
                    {
                        continue;
                    }

                    if (abilityMap.ContainsKey(c.Abilities[i].Id))
                    {
                        abilityMap[c.Abilities[i].Id].Update(c.Abilities[i]);
                    }
                    else
                    {
                        this.Abilities.Add(c.Abilities[i]);
                    }
                }
            }
        }

        public CharacterData GetCharacterData()
        {
            return GamedataManager.Instance.Gamedata.Characters.FindByPK(this.ID);
        }

        public StatData GetStatData()
        {
            // The evolution comes from the Evolution id or, when that is null or empty, from the
            // character's EvoLookup; the evolution's Stat key then selects the stat row.
            EvolutionData evo;

            if (String.IsNullOrEmpty(Evolution))
            {
                evo = GamedataManager.Instance.Gamedata.Evolution.FindByPK(this.GetCharacterData().EvoLookup);
            }
            else
            {
                evo = GamedataManager.Instance.Gamedata.Evolution.FindByPK(Evolution);
            }

            return GamedataManager.Instance.Gamedata.Stats.FindByPK(evo.Stat);
        }

        /// <summary>
        /// Sums each equipped gem's common-gem equivalent; quantities of 1 and 3 give 4.
        /// </summary>
        public int GetTotalEquippedGemsAsCommon()
        {
            int gemCount = 0;

            var gems = GetEquippedGems();
            for (int i = 0; i < gems.Count; i++)
            {
                gemCount += gems[i].GetCommonGemQuantity();
            }

            return gemCount;
        }

        /// <summary>
        /// Resolves the Gems ids through gamedata and skips ids with no entry; it returns an empty
        /// list when Gems is null.
        /// </summary>
        public List<GemData> GetEquippedGems()
        {
            List<GemData> equippedGems = new List<GemData>();
            if (this.Gems != null)
            {
                foreach (string id in this.Gems)
                {
                    var gem = GamedataManager.Instance.Gamedata.Gems.FindByPK(id);
                    if (gem == null)
                    {
                        continue;
                    }
                    equippedGems.Add(gem);
                }
            }

            return equippedGems;
        }

        /// <summary>
        /// Sums one stat across gems; callers can pass an already resolved list to skip the lookup.
        /// Stat types outside the six cases add nothing. For example, Health with gems of 10 and 5
        /// health returns 15.
        /// </summary>
        public int GetGemValueByStatDataType(StatDataType statDataType, List<GemData> equippedGems = null)
        {
            int value = 0;

            if (equippedGems == null)
            {
                equippedGems = GetEquippedGems();
            }

            foreach (GemData gem in equippedGems)
            {
                switch (statDataType)
                {
                    case StatDataType.Defense: value += gem.Defense; break;
                    case StatDataType.Evasion: value += gem.Evasion; break;
                    case StatDataType.Health: value += gem.Health; break;
                    case StatDataType.Initiative: value += gem.Initiative; break;
                    case StatDataType.Luck: value += gem.Luck; break;
                    case StatDataType.Strength: value += gem.Strength; break;
                }
            }

            return value;
        }

        // returns null if character doesn't exist in character list of gamedataManager
        static public Character CreateById(string id, int level)
        {
            // PopulateCharacterAbilities checks for null itself, so an unknown id passes through
            // as null.
            return PopulateCharacterAbilities(CreateCharacter(id, level));
        }

        public EvolutionData GetEvolutionData()
        {
            return GamedataManager.Instance.Gamedata.Evolution.FindByPK(this.Evolution);
        }

        /// <summary>
        /// Pairs ids[i] with levels[i], so levels needs at least as many entries as ids; unknown
        /// ids give null entries in the result.
        /// </summary>
        static public List<Character> CreateEnemies(List<string> ids, List<int> levels)
        {
            List<Character> chars = new List<Character>();

            for (int i = 0; i < ids.Count; i++)
            {
                chars.Add(CreateEnemyById(ids[i], levels[i]));
            }

            return chars;
        }

        // returns null if character doesn't exist in character list of gamedataManager
        static public Character CreateEnemyById(string id, int level)
        {
            return PopulateEnemyAbilities(CreateCharacter(id, level));
        }

        /// <summary>
        /// Shared base for both factories. Every created character has PlayerId "opponent", the
        /// character's default EvoLookup as its evolution, and empty Abilities and Selected lists
        /// ready to fill.
        /// </summary>
        static private Character CreateCharacter(string id, int level)
        {
            CharacterData cd = GamedataManager.Instance.Gamedata.Characters.FindByPK(id);
            if (cd == null)
            {
                return null;
            }

            return new Character
            {
                PlayerId = "opponent",
                ID = cd.ID,
                Abilities = new List<Ability>(),
                Selected = new List<string>(),
                Level = level,
                Evolution = cd.EvoLookup
            };
        }

        /// <summary>
        /// Takes the character's abilities from gamedata and keeps those listed in AbilityIDs or
        /// equal to BaseAbility, adding each at level 1 and marking it selected.
        /// </summary>
        static public Character PopulateCharacterAbilities(Character c)
        {
            if (c == null)
            {
                return null;
            }

            List<AbilityData> abilities = GamedataManager.Instance.Gamedata.Abilities.GetCharacterAbilities(c.GetCharacterData());
            CharacterData cData = c.GetCharacterData();

            for (int i = 0; i < abilities.Count; i++)
            {
                if (cData.AbilityIDs.Contains(abilities[i].ID) ||
                    cData.BaseAbility == abilities[i].ID)
                {
                    c.Abilities.Add(Ability.ValueOf(abilities[i], 1));
                    c.Selected.Add(abilities[i].ID);
                }
            }

            return c;
        }

        /// <summary>
        /// Adds the base ability first, then at most the first eight AbilityIDs, all selected, so
        /// an enemy gets up to nine abilities. Each level is then replaced by a value derived from
        /// the character level and the ability's rarity.
        /// </summary>
        static public Character PopulateEnemyAbilities(Character c)
        {
            // basic check to return null if the character is null.
            if (c == null)
            {
                return null;
            }

            CharacterData cData = c.GetCharacterData();

            AbilityData baseAbilityData = GamedataManager.Instance.Gamedata.Abilities.FindByPK(cData.BaseAbility);
            c.Abilities.Add(Ability.ValueOf(baseAbilityData, 1));
            c.Selected.Add(baseAbilityData.ID);

            for (int i = 0; i < cData.AbilityIDs.Count && i < 8; i++)
            {
                Ability a = Ability.ValueOf(GamedataManager.Instance.Gamedata.Abilities.FindByPK(cData.AbilityIDs[i]), 1);
                c.Abilities.Add(a);
                c.Selected.Add(a.Id);
            }

            // Set enemy ability levels according to their characters level
            foreach (Ability a in c.Abilities)
            {
                a.Level = GameplayUtility.CharacterLevelToAbilityLevel(c.Level, a.GetAbilityData().Rarity);
            }

            return c;
        }

        /// <summary>
        /// Returns abilities in the order of ids and skips ids this character lacks; if Abilities
        /// repeats an Id, the first instance is used.
        /// </summary>
        public List<Ability> GetAbilitiesFromIds(List<String> ids)
        {
            List<Ability> abilities = new List<Ability>();

            Dictionary<string, Ability> idToAbilityMap = new Dictionary<string, Ability>();
            foreach (Ability ability in this.Abilities)
            {
                if (idToAbilityMap.ContainsKey(ability.Id))
                {
                    continue;
                }
                idToAbilityMap.Add(ability.Id, ability);
            }

            foreach (string id in ids)
            {
                if (idToAbilityMap.ContainsKey(id))
                {
                    abilities.Add(idToAbilityMap[id]);
                }
            }

            return abilities;
        }

        /// <summary>
        /// Linear search that returns the first match by Id, or null.
        /// </summary>
        public Ability GetAbilityFromId(string id)
        {
            foreach (Ability a in this.Abilities)
            {
                if (a.Id == id)
                {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the talent list from gamedata on each call by clearing and refilling the same
        /// list instance, so a list returned earlier changes too. An Id containing "talent" is
        /// unlocked when the text after its first occurrence parses as an int no higher than
        /// TalentLevel; a suffix of 305 needs TalentLevel of at least 305. Ids whose suffix does
        /// not parse are skipped. The returned Ability objects are new, at level 1, and not
        /// refreshed.
        /// </summary>
        public List<Ability> GetUnlockedTalentAbilities()
        {
            //currently unlocked talent abilities
            if (this.UnlockedTalents == null)
            {
                this.UnlockedTalents = new List<Ability>();
            }
            else
            {
                this.UnlockedTalents.Clear();
            }

            string talent_keyword = "talent";

            //get all talent names of this character
            foreach (AbilityData ad in GamedataManager.Instance.Gamedata.Abilities.GetCharacterAbilities(this.GetCharacterData()))
            {
                Ability a = new Ability();
                a.Id = ad.ID;
                a.Level = 1;

                if (a.Id.Contains(talent_keyword))
                {
                    int parsedLevel;
                    int talent_key_pos = a.Id.IndexOf(talent_keyword);
                    string talentName = a.Id.Substring(talent_key_pos + talent_keyword.Length); //ex:ability_ch002_evo1_talent305, talent305

                    //only add talents with specific unlock rank by checking the number at the end of the talent ability string.
                    if (int.TryParse(talentName, out parsedLevel) && this.TalentLevel >= parsedLevel)
                    {
                        this.UnlockedTalents.Add(a);
                    }
                }
            }

            return this.UnlockedTalents;
        }

        /// <summary>
        /// Grows health from the stat row's base and max values by class type, using the account
        /// level from UserStat rather than this character's Level. It then adds gem health and
        /// clamps a negative total to 0.
        /// </summary>
        public int GetMaxHealth()
        {
            StatData sd = this.GetStatData();
            List<GemData> equippedGems = this.GetEquippedGems();
            int health = GameplayUtility.CalculateActorStatGrowth(
                                            this.GetCharacterData().ClassType,
                                            sd.HealthBase.GetValue(),
                                            sd.HealthMax.GetValue(),
                                            ClientManager.Instance.UserStat.Level,
                                            -1) + this.GetGemValueByStatDataType(StatDataType.Health, equippedGems);
            if (health < 0)
            {
                health = 0;
            }
            return health;
        }
    }
}
