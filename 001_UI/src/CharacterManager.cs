/*
 * Keeps the client's cached roster of characters and owned companions, which GetCharacters fills
 * from the character service, and sends every later change (ability and companion level-ups,
 * evolves, gems, skins and selections) through that service. Server replies are merged into the
 * cached objects in place, so screens holding references to them see new values. Callers take
 * snapshots (StoreCurrentCharacters, the selection stores and StoreOldTeamConfig) before a change
 * and read them back afterwards. SelectAbilities and SelectCompanions send a request only when the
 * live selection differs from a snapshot taken earlier. Upgradable-item notifications are first
 * reconciled when the roster is first cached.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone;

public class CharacterManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no check, so the most recently awoken instance is the one all callers
    /// reach.
    /// </summary>
    private static CharacterManager _instance;
    private List<Character> _characters = new List<Character>();
    private List<Companion> _companions = new List<Companion>();
    private Character _selectedCharacter;

    private const string KEY_PLAYER_PREFS_SELECTED_CHARACTER = "USER_SELECTED_CHARACTER";


    /// <summary>
    /// Snapshot copies filled by StoreCurrentCharacters; they change only when that method runs
    /// again.
    /// </summary>
    private List<Character> _previousCharacters = new List<Character>();
    private List<Companion> _previousCompanions = new List<Companion>();
    /// <summary>
    /// Keyed by character ID, holding each character's selection at the time of the last Store
    /// call; the HasSelected...Changed checks read these.
    /// </summary>
    private Dictionary<string, List<string>> _previousSelectedAbilities = new Dictionary<string, List<string>>();
    private Dictionary<string, List<string>> _previousSelectedCompanions = new Dictionary<string, List<string>>();

    public class TeamConfig
    {
        public int OldTeamLevel;
        public int OldTeamXp;
        public int OldPlayerLeague;
    }

    /// <summary>
    /// Stays null until StoreOldTeamConfig runs, and GetPreviousTeamConfig returns it as is.
    /// </summary>
    private TeamConfig _oldTeamConfig;


    public static CharacterManager Instance
    {
        get { return _instance; }
    }

    public List<Character> Characters
    {
        get { return _characters; }
    }

    public List<Companion> Companions
    {
        get { return _companions; }
    }

    public Character SelectedCharacter
    {
        get { return _selectedCharacter; }
    }

    public List<Character> PreviousCharacters
    {
        get { return _previousCharacters; }
    }

    private void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// ClientManager sends this to the managers beside it once the user's data has arrived; the
    /// roster is fetched then, so every screen finds the player's characters.
    /// </summary>
    private void OnClientDataDownloaded()
    {
        GetCharacters((error, characters) =>
        {
            if (error != null)
                Debug.LogError("Characters not loaded: " + error.message);
        });
    }

    public void GetCharacters(System.Action<ResponseError, List<Character>> callback)
    {
        var cm = ClientManager.Instance.CharacterService;
        // Characters are merged into the cached objects, but the companion list is replaced by the
        // response's list, so older references to companion objects stop being updated.
        cm.GetCharactersAndCompanions((error, result) =>
        {
            if (error != null)
            {
                callback(error, null);
                return;
            }

            // determine if this is the first time the characters are being cached
            bool firstCached = false;
            // && binds tighter than ||, so this reads (characters non-null and empty) or
            // (companions non-null and empty). An empty cache on either side counts as a first
            // load.
            if (_characters != null && _characters.Count <= 0 ||
                _companions != null && _companions.Count <= 0)
            {
                firstCached = true;
            }

            UpdateCharacters(result.Characters);
            _companions = result.Companions;

            // The caller is answered before the notifications are refreshed, so its callback sees
            // the merged roster but not yet the notification state.
            callback(null, _characters);

            // update any notifications, but only if this was the first set of characters cached
            if (firstCached)
            {
                UpdateUpgradableNotifications();
            }
        });
    }

    /// <summary>
    /// Merges by ID. Unknown IDs are appended using the incoming object itself, and each cached
    /// character is then updated from its incoming counterpart. Every cached ID must appear in the
    /// new list, because the indexer on charById throws for a missing key. Duplicate IDs in either
    /// list make Dictionary.Add throw.
    /// </summary>
    private void UpdateCharacters(List<Character> characters)
    {
        var oldCharById = new Dictionary<string, Character>();
        for (int i = 0; i < _characters.Count; i++)
            oldCharById.Add(_characters[i].ID, _characters[i]);

        var charById = new Dictionary<string, Character>();
        for (int i = 0; i < characters.Count; i++)
        {
            charById.Add(characters[i].ID, characters[i]);

            if (!oldCharById.ContainsKey(characters[i].ID))
                _characters.Add(characters[i]);
        }

        // Appended characters are also updated here, from themselves, so the loop covers old and
        // new entries alike.
        for (int i = 0; i < _characters.Count; i++)
            _characters[i].Update(charById[_characters[i].ID]);

        // The selection is restored only once. The ID saved on this device wins over the user's
        // server-side choice, and an ID not in the roster leaves the selection null.
        if (_selectedCharacter == null)
        {
            string characterId = PlayerPrefs.GetString(KEY_PLAYER_PREFS_SELECTED_CHARACTER);
            if (!string.IsNullOrEmpty(characterId))
                SelectCharacterById(characterId);
            else
                SelectCharacterById(ClientManager.Instance.User.SelectedCharacter);
        }
    }

    /// <summary>
    /// Only five class types map to fixed character IDs. Any other class type, or a roster without
    /// the mapped ID, returns null.
    /// </summary>
    public Character GetCharacterByClassType(GameplayCommon.ClassTypes classType)
    {
        foreach (Character c in _characters)
        {
            if (c.ID == "lion" && classType == GameplayCommon.ClassTypes.LION)
                return c;
            if (c.ID == "scarecrow" && classType == GameplayCommon.ClassTypes.SCARECROW)
                return c;
            if (c.ID == "ophelia" && classType == GameplayCommon.ClassTypes.OPHELIA)
                return c;
            if (c.ID == "tinman" && classType == GameplayCommon.ClassTypes.TINMAN)
                return c;
            if (c.ID == "jack" && classType == GameplayCommon.ClassTypes.JACK)
                return c;
        }

        return null;
    }

    public Character GetCharacterByID(string id)
    {
        foreach (Character c in _characters)
        {
            if (c.ID == id)
                return c;
        }

        return null;
    }


    public void SelectAbilities(Character character, System.Action<ResponseError> callback)
    {
        // Under the automation setup the call reports success without contacting the service.
        if (Setup.LoadAutomation)
        {
            callback(null);
            return;
        }

        // Without a snapshot from StoreCurrentSelectedAbilities for this character, the check
        // returns false and nothing is sent.
        if (!HasSelectedAbilitiesChanged(character.ID))
        {
            callback(null);
            return;
        }

        ClientManager.Instance.CharacterService.SelectAbilities(character, callback);
    }

    #region Level Up

    public void LevelUpAbility(Ability ability, System.Action<ResponseError> callback)
    {
        // The boolean is the only difference from MaxLevelUpAbility, which passes true.
        ClientManager.Instance.CharacterService.LevelUpAbility(ability, false, (err, character) =>
        {
            UpdateCharacterCallback(err, character, callback);
        });
    }

    public void MaxLevelUpAbility(Ability ability, System.Action<ResponseError> callback)
    {
        ClientManager.Instance.CharacterService.LevelUpAbility(ability, true, (err, character) =>
        {
            UpdateCharacterCallback(err, character, callback);
        });
    }

    public void LevelUpCompanion(Companion companion, System.Action<ResponseError> callback)
    {
        ClientManager.Instance.CharacterService.LevelUpCompanion(companion, false, (err, res) =>
        {
            UpdateCompanionCallback(err, companion, res, callback);
        });
    }

    public void MaxLevelUpCompanion(Companion companion, System.Action<ResponseError> callback)
    {
        ClientManager.Instance.CharacterService.LevelUpCompanion(companion, true, (err, res) =>
        {
            UpdateCompanionCallback(err, companion, res, callback);
        });
    }

    /// <summary>
    /// The reply may list several companions. Only the entry with the same ID is copied into the
    /// caller's companion object. A null reply, a missing list or no matching entry still reports
    /// success without changing anything.
    /// </summary>
    private void UpdateCompanionCallback(ResponseError err, Companion companion, BELNEZA.Client.Model.CompanionWrapper res, System.Action<ResponseError> callback)
    {
        if (err != null)
        {
            callback(err);
            return;
        }

        if (res == null || res.Companions == null)
        {
            callback(null);
            return;
        }

        Companion comp = null;
        for (int i = 0; i < res.Companions.Count; i++)
        {
            if (res.Companions[i].ID == companion.ID)
            {
                comp = res.Companions[i];
                break;
            }
        }

        if (comp != null)
            companion.Update(comp);

        callback(null);
    }

    #endregion

    #region Evolve

    public void EvolveAbility(Ability ability, System.Action<ResponseError> callback)
    {
        ClientManager.Instance.CharacterService.EvolveAbility(ability, (err, character) =>
        {
            UpdateCharacterCallback(err, character, callback);
        });
    }

    public void EvolveCharacter(Character character, System.Action<ResponseError> callback)
    {
        ClientManager.Instance.CharacterService.EvolveCharacter(character, (err, c) =>
        {
            UpdateCharacterCallback(err, c, callback);
        });
    }

    /// <summary>
    /// Success relies on UpdateCharacter, which needs the returned character to be cached already.
    /// </summary>
    private void UpdateCharacterCallback(ResponseError error, Character character, System.Action<ResponseError> callback)
    {
        if (error != null)
        {
            callback(error);
            return;
        }

        UpdateCharacter(character);
        callback(null);
    }

    #endregion

    #region Socket Gem

    public void SocketGem(Character character, string gemId, System.Action<ResponseError> callback)
    {
        // Socketing and removal share SocketGemCallback, because both replies carry the updated
        // character and inventory.
        ClientManager.Instance.CharacterService.SocketGem(character, gemId, (err,
            result) => { SocketGemCallback(err, result, callback); });
    }

    public void RemoveGem(Character character, string gemId, System.Action<ResponseError> callback)
    {
        ClientManager.Instance.CharacterService.RemoveGem(character, gemId, (err,
            result) => { SocketGemCallback(err, result, callback); });
    }

    #endregion

    #region Companions

    /// <summary>
    /// Replaces the cached companion list with the response's list, which is also the one handed to
    /// the caller. Unlike GetCharacters, it does not refresh notifications.
    /// </summary>
    public void GetCompanions(System.Action<ResponseError, List<Companion>> callback)
    {
        ClientManager.Instance.CharacterService.GetCompanions((err, result) =>
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }

            _companions = result.Companions;

            callback(null, result.Companions);
        });
    }

    public void SelectCompanions(Character character, System.Action<ResponseError> callback)
    {
        // The quick-start and automation setups both skip the request. Ability selection skips it
        // only for automation.
        if (Setup.LoadQuickStart || Setup.LoadAutomation)
        {
            callback(null);
            return;
        }

        // As with abilities, a character with no stored companion snapshot is treated as
        // unchanged.
        if (!HasSelectedCompanionsChanged(character))
        {
            callback(null);
            return;
        }

        ClientManager.Instance.CharacterService.SelectCompanions(character, callback);
    }

    #endregion

    public bool HasCharacter(string id)
    {
        for (int i = 0; i < _characters.Count; i++)
        {
            // Case-sensitive comparison, unlike FindCharacterById, which lowercases its input.
            if (_characters[i].ID.Equals(id))
                return true;
        }

        return false;
    }

    private void SocketGemCallback(ResponseError error, SocketGemResponse response,
        System.Action<ResponseError> callback)
    {
        if (error != null)
        {
            callback(error);
            return;
        }

        // The character is updated before the inventory, and the callback runs only after both.
        UpdateCharacter(response.Character);
        InventoryManager.Instance.UpdateInventory(response.Inventory);
        callback(null);
    }

    public void SelectSkin(Character character, string skinId, System.Action<ResponseError> callback)
    {
        ClientManager.Instance.CharacterService.SelectSkin(character, skinId, (err, result) =>
        {
            if (err != null)
            {
                callback(err);
                return;
            }

            UpdateCharacter(result);
            callback(null);
        });
    }

    /// <summary>
    /// The first match becomes the selection and is written to the user object, when one exists,
    /// and to PlayerPrefs. This local copy is what UpdateCharacters restores first. An unknown ID
    /// changes nothing.
    /// </summary>
    public void SelectCharacterById(string characterId)
    {
        foreach (Character c in _characters)
        {
            if (c.ID == characterId)
            {
                _selectedCharacter = c;
                if (ClientManager.Instance != null && ClientManager.Instance.User != null)
                    ClientManager.Instance.User.SelectedCharacter = characterId;

                PlayerPrefs.SetString(KEY_PLAYER_PREFS_SELECTED_CHARACTER, characterId);
                PlayerPrefs.Save();
                break;
            }
        }
    }

    public Character FindCharacterById(string characterId)
    {
        // Only the query is lowercased, so a stored ID must already be lowercase to match. "Lion"
        // finds "lion", but a stored "Lion" is never found. A null ID throws here.
        string id = characterId.ToLower();
        for (int i = 0; i < _characters.Count; i++)
        {
            if (_characters[i].ID == id)
                return _characters[i];
        }

        return null;
    }

    public Companion FindOwnedCompanionById(string compId)
    {
        for (int i = 0; i < _companions.Count; i++)
        {
            if (_companions[i].ID.Equals(compId))
                return _companions[i];
        }

        return null;
    }

    public Ability FindOwnedAbilityById(string abilityId)
    {
        for (int i = 0; i < _characters.Count; i++)
        {
            for (int j = 0; j < _characters[i].Abilities.Count; j++)
            {
                if (_characters[i].Abilities[j].Id.Equals(abilityId))
                    return _characters[i].Abilities[j];
            }
        }

        return null;
    }

    /// <summary>
    /// Companions are searched before abilities, so an ID owned as both is decremented only on the
    /// companion. There is no floor at zero.
    /// </summary>
    public void DecrementCardAccumulated(string id)
    {
        // determine if the id is a companion or ability
        var comp = FindOwnedCompanionById(id);
        if (comp != null)
        {
            comp.Accumulated--;
            return;
        }

        var abi = FindOwnedAbilityById(id);
        if (abi != null)
            abi.Accumulated--;
    }

    public void UpdateCharacter(Character updatedCharacter)
    {
        // FindCharacterById returns null for an uncached ID, and the Update call would then throw,
        // so the character must already be in the roster.
        var c = FindCharacterById(updatedCharacter.ID);
        c.Update(updatedCharacter);
    }

    /// <summary>
    /// The caller's dictionary is modified: each ID found on a cached ability gets its count added
    /// and its value set to -1, marking it consumed. For {"a":3,"b":2} with "a" owned at
    /// Accumulated 5, "a" becomes 8 and only "b" reaches the second loop.
    /// </summary>
    public void UpdateCharactersWithAbilities(Dictionary<string, int> abilities)
    {
        if (abilities == null)
            return;

        for (int i = 0; i < _characters.Count; i++)
        {
            for (int j = 0; j < _characters[i].Abilities.Count; j++)
            {
                var ability = _characters[i].Abilities[j];
                if (abilities.ContainsKey(ability.Id))
                {
                    ability.Accumulated += abilities[ability.Id];
                    abilities[ability.Id] = -1;
                }
            }
        }

        // have remaining abilities in the collection; add them to the respective characters
        foreach (var kvp in abilities)
        {
            // An incoming count of exactly -1 is indistinguishable from the consumed marker and is
            // skipped.
            if (kvp.Value == -1)
                continue;

            // IDs unknown to the game data are dropped silently.
            var abilityData = GamedataManager.Instance.Gamedata.Abilities.FindByPK(kvp.Key);
            if (abilityData == null)
                continue;

            var newAbi = new Ability();
            newAbi.Id = abilityData.ID;
            newAbi.Level = 1;
            newAbi.Accumulated = kvp.Value;

            // The new ability goes to the character whose ID equals the lowercased class name from
            // game data. If no such character is cached, the Add below throws.
            var character = Instance.FindCharacterById(abilityData.Class.ToString().ToLower());
            character.Abilities.Add(newAbi);
            // New abilities raise a notification at once, while merged counts raise none.
            NotificationsManager.Instance.StoreNewNotification(NotificationType.ABILITIES, abilityData.ID, null);
        }
    }

    /// <summary>
    /// Uses the same -1 consumed marker as UpdateCharactersWithAbilities and also modifies the
    /// caller's dictionary. Known IDs add to Accumulated, and unknown IDs found in game data become
    /// new level-1 companions.
    /// </summary>
    public void UpdateCompanions(Dictionary<string, int> companions)
    {
        if (companions == null)
            return;

        for (int i = 0; i < _companions.Count; i++)
        {
            var comp = _companions[i];
            if (companions.ContainsKey(comp.ID))
            {
                comp.Accumulated += companions[comp.ID];
                companions[comp.ID] = -1;
            }
        }

        // have remaining companions in the collection; add them to the cache, since they are new
        int owned = _companions.Count;
        foreach (var kvp in companions)
        {
            if (kvp.Value == -1)
                continue;

            var compData = GamedataManager.Instance.Gamedata.Companions.FindByPK(kvp.Key);
            if (compData == null)
                continue;

            var t = new Companion();
            t.ID = compData.ID;
            t.Level = 1;
            t.Accumulated = kvp.Value;

            _companions.Add(t);
            NotificationsManager.Instance.StoreNewNotification(NotificationType.COMPANIONS, compData.ID, null);
        }

        // The server puts a new companion on the loadout of every hero with room for it, so the
        // heroes are fetched again.
        if (_companions.Count > owned)
            GetCharacters((error, characters) => { });
    }

    /// <summary>
    /// Returns the first matching ability in roster order and searches the same data as
    /// FindOwnedAbilityById.
    /// </summary>
    public Ability GetAbilityFromCharacterById(string id)
    {
        for (int i = 0; i < _characters.Count; i++)
        {
            var charac = _characters[i];
            for (int j = 0; j < charac.Abilities.Count; j++)
            {
                if (charac.Abilities[j].Id.Equals(id))
                    return charac.Abilities[j];
            }
        }

        return null;
    }

    /// <summary>
    /// Searches the snapshot from StoreCurrentCharacters, so it returns the state from before a
    /// change for comparison with the live one.
    /// </summary>
    public Ability GetAbilityFromPreviousCharacterById(string id)
    {
        for (int i = 0; i < _previousCharacters.Count; i++)
        {
            var charac = _previousCharacters[i];
            for (int j = 0; j < charac.Abilities.Count; j++)
            {
                if (charac.Abilities[j].Id.Equals(id))
                    return charac.Abilities[j];
            }
        }

        return null;
    }

    public Companion GetPlayerCompanionById(string id)
    {
        for (int i = 0; i < _companions.Count; i++)
        {
            if (_companions[i].ID.Equals(id))
                return _companions[i];
        }

        return null;
    }

    public Companion GetPreviousCompanionById(string id)
    {
        for (int i = 0; i < _previousCompanions.Count; i++)
        {
            if (_previousCompanions[i].ID.Equals(id))
                return _previousCompanions[i];
        }

        return null;
    }

    /// <summary>
    /// Keeps the order of the character's selection. Selected IDs with no owned companion are
    /// skipped, and a repeated ID yields the companion twice.
    /// </summary>
    public List<Companion> GetCharacterCompanions(Character character)
    {
        var characterCompanions = new List<Companion>();
        foreach (var s in character.SelectedCompanions)
        {
            for (int i = 0; i < _companions.Count; i++)
            {
                if (_companions[i].ID.Equals(s))
                {
                    characterCompanions.Add(_companions[i]);
                    break;
                }
            }
        }

        return characterCompanions;
    }

    /// <summary>
    /// Each entry is rebuilt through the Character and Companion copy constructors, so the snapshot
    /// lists hold distinct objects from the cache.
    /// </summary>
    public void StoreCurrentCharacters()
    {
        _previousCharacters.Clear();
        for (int i = 0; i < _characters.Count; i++)
        {
            var temp = new Character(_characters[i]);
            _previousCharacters.Add(temp);
        }

        _previousCompanions.Clear();
        for (int i = 0; i < _companions.Count; i++)
        {
            var temp = new Companion(_companions[i]);
            _previousCompanions.Add(temp);
        }
    }

    public void StoreCurrentSelectedAbilities()
    {
        _previousSelectedAbilities.Clear();
        for (int i = 0; i < _characters.Count; i++)
        {
            var tempList = new List<string>();
            for (int j = 0; j < _characters[i].Selected.Count; j++)
            {
                // Stored as strings, and HasSelectedAbilitiesChanged compares the live entries
                // against these strings with Equals.
                tempList.Add(_characters[i].Selected[j].ToString());
            }

            _previousSelectedAbilities.Add(_characters[i].ID, tempList);
        }
    }

    public void StoreCurrentSelectedCompanions()
    {
        _previousSelectedCompanions.Clear();
        for (int i = 0; i < _characters.Count; i++)
        {
            var tempList = new List<string>();
            for (int j = 0; j < _characters[i].SelectedCompanions.Count; j++)
            {
                tempList.Add(_characters[i].SelectedCompanions[j]);
            }

            _previousSelectedCompanions.Add(_characters[i].ID, tempList);
        }
    }

    /// <summary>
    /// Returns false for a character with no snapshot, one no longer cached, or one with a null
    /// selection. Otherwise the comparison is positional, so ["a","b"] against ["b","a"] counts as
    /// changed.
    /// </summary>
    public bool HasSelectedAbilitiesChanged(string characterId)
    {
        if (!_previousSelectedAbilities.ContainsKey(characterId))
        {
            return false;
        }

        var oldAbilities = _previousSelectedAbilities[characterId];
        var charactersById = new Dictionary<string, Character>();
        foreach (var c in _characters)
            charactersById.Add(c.ID, c);

        if (!charactersById.ContainsKey(characterId) || charactersById[characterId].Selected == null)
        {
            return false;
        }

        var newAbilities = charactersById[characterId].Selected;

        if (oldAbilities.Count != newAbilities.Count)
        {
            return true;
        }

        for (int i = 0; i < newAbilities.Count; i++)
        {
            if (!newAbilities[i].Equals(oldAbilities[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Also positional: a reordered selection of the same companions counts as a change. A
    /// character with no snapshot counts as unchanged.
    /// </summary>
    public bool HasSelectedCompanionsChanged(Character character)
    {
        if (!_previousSelectedCompanions.ContainsKey(character.ID))
        {
            return false;
        }

        var oldCompanions = _previousSelectedCompanions[character.ID];

        if (oldCompanions.Count != character.SelectedCompanions.Count)
        {
            return true;
        }

        for (int i = 0; i < oldCompanions.Count; i++)
        {
            if (!character.SelectedCompanions[i].Equals(oldCompanions[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The user stats are cast to int here, so GetPreviousTeamConfig reports level, XP and league
    /// as plain integers.
    /// </summary>
    public void StoreOldTeamConfig()
    {
        //store current team level, xp and league
        _oldTeamConfig = new TeamConfig()
        {
            OldTeamLevel = (int)ClientManager.Instance.UserStat.Level,
            OldTeamXp = (int)ClientManager.Instance.UserStat.XP,
            OldPlayerLeague = (int)ClientManager.Instance.UserStat.League
        };
    }

    public TeamConfig GetPreviousTeamConfig()
    {
        return _oldTeamConfig;
    }

    #region Upgradable Notifications

    /// <summary>
    /// Each item is either stored or removed, so repeated calls bring the notifications into line
    /// with the current roster rather than only adding to them.
    /// </summary>
    public void UpdateUpgradableNotifications()
    {
        UpdateAbilityNotifications();
        UpdateCompanionNotifications();
    }

    private void UpdateAbilityNotifications()
    {
        for (int i = 0; i < _characters.Count; i++)
        {
            for (int j = 0; j < _characters[i].Abilities.Count; j++)
            {
                var ability = _characters[i].Abilities[j];
                // Null entries in the ability lists are skipped, not treated as errors.
                if (ability == null)
                    continue;

                if (ability.IsUpgradable())
                {
                    NotificationsManager.Instance.StoreNewNotification(
                        NotificationType.ABILITIES_UPGRADABLE, ability.Id, null);
                }
                else
                {
                    NotificationsManager.Instance.RemoveNotification(
                        NotificationType.ABILITIES_UPGRADABLE, ability.Id);
                }
            }
        }
    }

    private void UpdateCompanionNotifications()
    {
        for (int i = 0; i < _companions.Count; i++)
        {
            var companion = _companions[i];
            if (companion == null)
                continue;

            if (companion.IsUpgradable())
            {
                NotificationsManager.Instance.StoreNewNotification(
                    NotificationType.COMPANIONS_UPGRADABLE, companion.ID, null);
            }
            else
            {
                NotificationsManager.Instance.RemoveNotification(
                    NotificationType.COMPANIONS_UPGRADABLE, companion.ID);
            }
        }
    }

    #endregion

    /// <summary>
    /// An ID that is not cached reads as locked.
    /// </summary>
    public bool IsCharacterUnlocked(string id)
    {
        for (int i = 0; i < _characters.Count; i++)
        {
            if (_characters[i].ID == id)
            {
                return _characters[i].Unlocked;
            }
        }

        return false;
    }

    /// <summary>
    /// Changes only the local flag, on every matching entry; no service call is made.
    /// </summary>
    public void UnlockCharacterById(string id)
    {
        for (int i = 0; i < _characters.Count; i++)
        {
            if (_characters[i].ID == id)
            {
                _characters[i].Unlocked = true;
            }
        }
    }

    public void UnlockCharacterByRecipe(string recipeId)
    {
        // The marker check also guarantees an underscore exists, so IndexOf cannot return -1.
        // "lion_recipe_item" unlocks "lion". An ID beginning with an underscore gives an empty
        // prefix and is ignored.
        if (recipeId.Contains("_recipe_item"))
        {
            var charId = recipeId.Substring(0, recipeId.IndexOf('_'));
            if (!string.IsNullOrEmpty(charId))
            {
                UnlockCharacterById(charId);
            }
        }
    }
}
