/*
 * Wraps the character-related server endpoints: fetching characters and companions, choosing
 * abilities and companions, levelling, evolving, picking skins and socketing gems. Each method
 * builds a small request object, or none for the GET calls, and sends it through the shared
 * ClientManager client. It then answers through the caller's callback. Methods that return data
 * pass the error with a null result on failure and the unwrapped result on success. The two evolve
 * calls also push the returned inventory into InventoryManager before calling back. The plain
 * classes at the end are the request and response shapes these calls exchange.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using UI;

namespace BELNEZA.Client.Service
{
	public class CharacterService {
		public CharacterService() {

        }

        /// <summary>
        /// Fetches characters and companions in one GET. On error the second callback argument is
        /// null and the response is not read at all.
        /// </summary>
        public void GetCharactersAndCompanions(Action<ResponseError, CharacterWrapper> callback)
        {
            ClientManager.Instance.Client
                .At("/user/characters")
                .Get<OZResponseWrapper<CharacterWrapper>>(
                (ResponseError err, OZResponseWrapper<CharacterWrapper> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    // Only the inner result is handed on; no other part of the wrapper is used.
                    callback(null, res.result);
                });
        }

        /// <summary>
        /// Same flow as the call above, but it returns only the companion data.
        /// </summary>
        public void GetCompanions(Action<ResponseError, CompanionWrapper> callback)
        {
            ClientManager.Instance.Client
                .At("/user/companions")
                .Get<OZResponseWrapper<CompanionWrapper>>(
                (ResponseError err, OZResponseWrapper<CompanionWrapper> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                });
        }

        /// <summary>
        /// Sends the character's ID with its current Selected list. The server reply is discarded
        /// and the callback receives only the error, null on success, so the caller keeps its own
        /// copy of the selection.
        /// </summary>
        public void SelectAbilities(Character character, Action<ResponseError> callback)
        {
            SelectAbilitiesRequest body = new SelectAbilitiesRequest();
            body.chr_id = character.ID;
            body.abilities = character.Selected;

            ClientManager.Instance.Client
                .At("/character/ability/select")
                .Body(body)
                .Post<BaseResponseWrapper>(
                (ResponseError err, BaseResponseWrapper res) =>
                {
                    callback(err);
                });
        }

        /// <summary>
        /// Mirrors SelectAbilities, sending the character's SelectedCompanions list instead.
        /// </summary>
        public void SelectCompanions(Character character, Action<ResponseError> callback)
        {
            SelectCompanionsRequest body = new SelectCompanionsRequest();
            body.chr_id = character.ID;
            body.companions = character.SelectedCompanions;

            ClientManager.Instance.Client
                .At("/character/companions/select")
                .Body(body)
                .Post<BaseResponseWrapper>(
                (ResponseError err, BaseResponseWrapper res) =>
                {
                    callback(err);
                });
        }

        /// <summary>
        /// maxLevelUp is sent as the max flag, so one endpoint handles both a single step and a
        /// maximal one. The callback gets the updated Character.
        /// </summary>
        public void LevelUpAbility(Ability ability, bool maxLevelUp, Action<ResponseError, Character> callback)
        {
            AbilityUpdate body = new AbilityUpdate();
            body.ability = ability.Id;
            body.max = maxLevelUp;

            ClientManager.Instance.Client
                .At("/character/ability/level-up")
                .Body(body)
                .Post<OZResponseWrapper<Character>>(
                (ResponseError err, OZResponseWrapper<Character> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                });
        }

        /// <summary>
        /// Same request pattern for companions, but the reply is a whole CompanionWrapper rather
        /// than a single companion.
        /// </summary>
        public void LevelUpCompanion(Companion companion, bool maxLevelUp, Action<ResponseError, CompanionWrapper> callback)
        {
            CompanionUpdate body = new CompanionUpdate();
            body.companion = companion.ID;
            body.max = maxLevelUp;

            ClientManager.Instance.Client
                .At("/companion/level-up")
                .Body(body)
                .Post<OZResponseWrapper<CompanionWrapper>>(
                (ResponseError err, OZResponseWrapper<CompanionWrapper> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                });
        }

        /// <summary>
        /// Posts to a separate max endpoint. The max field is never set here, so the body carries
        /// its default false, and only the path tells this apart from LevelUpCompanion(companion,
        /// false).
        /// </summary>
        public void MaxLevelUpCompanion(Companion companion, Action<ResponseError, CompanionWrapper> callback)
        {
            CompanionUpdate body = new CompanionUpdate();
            body.companion = companion.ID;

            ClientManager.Instance.Client
                .At("/companion/level-up-max")
                .Body(body)
                .Post<OZResponseWrapper<CompanionWrapper>>(
                (ResponseError err, OZResponseWrapper<CompanionWrapper> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                });
        }

        /// <summary>
        /// Evolve replies bundle the updated character with an inventory; max in the body stays
        /// false.
        /// </summary>
        public void EvolveAbility(Ability ability, Action<ResponseError, Character> callback)
        {
            AbilityUpdate body = new AbilityUpdate();
            body.ability = ability.Id;

            ClientManager.Instance.Client
                .At("/character/ability/evolve")
                .Body(body)
                .Post<OZResponseWrapper<EvolveResponse>>(
                (ResponseError err, OZResponseWrapper<EvolveResponse> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    // The inventory is applied before the callback runs, so handlers that read
                    // InventoryManager already see the state after evolution.
                    InventoryManager.Instance.UpdateInventory(res.result.Inventory);
                    callback(null, res.result.Character);
                });
        }

        /// <summary>
        /// Same flow as EvolveAbility, but keyed by character ID; it shares EvolveResponse and the
        /// inventory update.
        /// </summary>
        public void EvolveCharacter(Character character, Action<ResponseError, Character> callback)
        {
            CharacterUpdate body = new CharacterUpdate();
            body.chr_id = character.ID;

            ClientManager.Instance.Client
                .At("/character/evolve")
                .Body(body)
                .Post<OZResponseWrapper<EvolveResponse>>(
                (ResponseError err, OZResponseWrapper<EvolveResponse> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    InventoryManager.Instance.UpdateInventory(res.result.Inventory);
                    callback(null, res.result.Character);
                });
        }

        /// <summary>
        /// Sends the character ID and the chosen skin ID; the callback gets the character as the
        /// server returns it.
        /// </summary>
        public void SelectSkin(Character character, string skinId, Action<ResponseError, Character> callback)
        {
            SelectSkinRequest body = new SelectSkinRequest();
            body.chr_id = character.ID;
            body.skin = skinId;

            ClientManager.Instance.Client
                .At("/character/skin/select")
                .Body(body)
                .Post<OZResponseWrapper<Character>>(
                (ResponseError err, OZResponseWrapper<Character> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                });
        }

        /// <summary>
        /// SocketGem and RemoveGem differ only in the flag they pass to ToggleSocket.
        /// </summary>
        public void SocketGem(Model.Character character, string gemId, Action<ResponseError, SocketGemResponse> callback)
        {
            ToggleSocket(character, gemId, true, callback);
        }

        public void RemoveGem(Model.Character character, string gemId, Action<ResponseError, SocketGemResponse> callback)
        {
            ToggleSocket(character, gemId, false, callback);
        }

        private void ToggleSocket(Model.Character character, string gemId, bool socket, Action<ResponseError, SocketGemResponse> callback)
        {
            // true picks the socket endpoint and false the remove one; both send the same
            // character and gem IDs.
            string url = socket ? "/character/gem/socket" : "/character/gem/remove";
            SocketGem body = new SocketGem();
            body.gem_id = gemId;
            body.chr_id = character.ID;

            ClientManager.Instance.Client
                .At(url)
                .Body(body)
                .Post<OZResponseWrapper<SocketGemResponse>>(
                (ResponseError err, OZResponseWrapper<SocketGemResponse> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    // Unlike the evolve calls, this does not write the inventory to
                    // InventoryManager; the caller receives the whole SocketGemResponse, inventory
                    // included.
                    callback(null, res.result);
                });
        }
    }

    /// <summary>
    /// Reply shape of both gem endpoints, mapped from the lowercase JSON keys.
    /// </summary>
    public class SocketGemResponse
    {
        [Newtonsoft.Json.JsonProperty("character")]
        public Model.Character Character;

        [Newtonsoft.Json.JsonProperty("inventory")]
        public Model.Inventory Inventory;
    }

    /// <summary>
    /// The request bodies below use their snake_case wire names directly as field names, with no
    /// JsonProperty mapping.
    /// </summary>
    public class SelectAbilitiesRequest
    {
        public string chr_id;
        /// <summary>
        /// SelectAbilities replaces this empty list with the character's own Selected list.
        /// </summary>
        public List<string> abilities = new List<string>();
    }

    public class SelectCompanionsRequest
    {
        public string chr_id;
        public List<string> companions = new List<string>();
    }

    public class CharacterUpdate
    {
        public string chr_id;
    }

    public class AbilityUpdate
    {
        public string ability;
        public bool max;
    }

    public class CompanionUpdate
    {
        public string companion;
        public bool max;
    }

    public class SocketGem
    {
        public string chr_id;
        public string gem_id;
    }

    /// <summary>
    /// Same shape as SocketGemResponse, kept as its own type for the evolve endpoints.
    /// </summary>
    public class EvolveResponse
    {
        [Newtonsoft.Json.JsonProperty("character")]
        public Model.Character Character;

        [Newtonsoft.Json.JsonProperty("inventory")]
        public Model.Inventory Inventory;
    }

    public class SelectSkinRequest
    {
        public string chr_id;
        public string skin;
    }
}
