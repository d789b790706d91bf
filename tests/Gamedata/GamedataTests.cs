/*
 * Checks the shipped game data as GamedataManager loads it, read through its tables and through
 * LocalizationManager, with a Core object built as the game builds it. Each test runs from the
 * repository root so Resources finds the shipped assets, and gets its own temporary
 * persistent-data folder. Dispose restores the working directory, the engine player and
 * Setup.fromMenu. The tests cover filled sections and lookups, rejected loads that keep the
 * current tables, localization fallback, and the server's data replacing an older copy after login
 * and being cached for the next start.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Gamedata
{
    /// <summary>The shipped game data through GamedataManager, BaseGameData and LocalizationManager, as Core sets them up.</summary>
    public class GamedataTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance, so a copy cached by one test is never read by
        /// another.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "gd-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so Dispose can restore it, because the constructor changes the process-wide
        /// current directory.
        /// </summary>
        readonly string cwd = Directory.GetCurrentDirectory();
        readonly GameObject core;

        public GamedataTests()
        {
            // The engine and the server stand-in find 001_UI/Resources above the current folder.
            Directory.SetCurrentDirectory(RepoRoot());
            // Player is reset before Core is built and again in Dispose, so each test starts and
            // ends on a fresh engine state.
            Player.Reset();
            Application.SetPersistentDataPath(dir);
            // As Core adds them, in its order.
            core = new GameObject("Core");
            core.AddComponent<BELNEZA.AssetManager>();
            core.AddComponent<ClientManager>();
            core.AddComponent<GamedataManager>();
            core.AddComponent<MainThreadManager>();
            core.AddComponent<LocalizationManager>();
        }

        public void Dispose()
        {
            // Setup.fromMenu is static and is set by LevelInfoListReadsItsLevels. Clearing it
            // keeps that setting from reaching other tests.
            Setup.fromMenu = false;
            Player.Reset();
            Directory.SetCurrentDirectory(cwd);
            // The folder stays in the temp folder: the analytics SDK's threads may still save this test's events into it.
        }

        /// <summary>
        /// The attribute fills in this source file's path. Two levels up from tests/Gamedata is the
        /// repository root.
        /// </summary>
        static string RepoRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));

        /// <summary>
        /// Loaded again on every read, so each test parses and changes its own copy.
        /// </summary>
        static string Shipped => ((TextAsset)Resources.Load("gamedata")).text;

        [Fact]
        public void ShippedDataFillsEverySectionAndFindsRecords()
        {
            var gm = GamedataManager.Instance;
            Assert.NotNull(gm.Gamedata);
            Assert.Equal(32, gm.Hash.Length);
            // Every field mapped to a JSON property must be filled, and a missing section names
            // itself in the failure.
            foreach (FieldInfo f in typeof(GamedataWrapper).GetFields())
                if (f.GetCustomAttribute<JsonPropertyAttribute>() != null)
                    Assert.True(f.GetValue(gm.Gamedata) != null, f.Name + " missing");

            var gd = gm.Gamedata;
            CharacterData lion = gd.Characters.FindByPK("lion");
            Assert.Equal(GameplayCommon.ClassTypes.LION, lion.ClassType);
            // Every ability id the character lists must resolve to ability data. A null entry
            // marks an id that has no record.
            Assert.Equal(lion.AbilityIDs.Count, lion.GetAbilityData().FindAll(a => a != null).Count);
            EvolutionData evo = gd.Evolution.FindByPK(lion.EvoLookup);
            Assert.NotNull(evo.GetNextEvoData());
            Assert.True(gd.Stats.FindByPK(evo.Stat).Growth(StatDataType.Health, 5) > 0);
            Assert.IsType<CompanionData>(Consumables.FindItemByKey("comp_toto"));
            Assert.Equal(Consumables.Types.SoftCurrency, gd.ItemTypes.FindByPK(6).ConsumableType());
            Assert.True(gd.PlayerExperience.FindByPK(2).XpReq > 0);
            Assert.Equal("Hubx_merged", gd.Constants.GetStringConstant("hub_level"));
            Assert.Equal(new[] { "en", "debug" }, gd.Constants.GetSupportedLanguages());
            // An unknown key returns null instead of throwing.
            Assert.Null(gd.Characters.FindByPK("no_such_character"));
        }

        [Fact]
        public void MalformedDataKeepsTheCurrentTables()
        {
            var gm = GamedataManager.Instance;
            GamedataWrapper before = gm.Gamedata;
            string hash = gm.Hash;

            // Two rejected loads: a section given as a number, and one record whose level is a
            // string.
            Assert.False(gm.Load("{\"characters\": 5}", "v2", null, ""));
            JObject badNumber = JObject.Parse(Shipped);
            badNumber["evolution"]["items"][0]["level"] = "one";
            Assert.False(gm.Load(badNumber.ToString(), "v3", null, ""));

            // Neither rejected load replaced the tables or the hash, and the version is still the
            // builtin one.
            Assert.Same(before, gm.Gamedata);
            Assert.Equal(hash, gm.Hash);
            Assert.Equal("builtin", gm.Version);
        }

        [Fact]
        public void SectionWhosePkNamesNoFieldFindsNothing()
        {
            JObject data = JObject.Parse(Shipped);
            // The primary key now names a field the records lack. The load still succeeds and
            // keeps the records, but no record can be found by key.
            data["characters"]["pk"] = "key";
            Assert.True(GamedataManager.Instance.Load(data.ToString(), "v2", null, ""));
            Assert.Null(GamedataManager.Instance.Gamedata.Characters.FindByPK("lion"));
            Assert.NotEmpty(GamedataManager.Instance.Gamedata.Characters.Items);
        }

        [Fact]
        public void LocalizesInTheCurrentLanguageAndFallsBack()
        {
            var loc = LocalizationManager.Instance;
            // An en_GB locale resolves to the listed language en.
            loc.SetLocale("en_GB");
            loc.LoadLanguage(() => { });
            Assert.Equal("en", LocalizationManager.Locale);
            Assert.Equal("Connecting to the server...", loc.Localize("ID_SET_1_STEP_11"));
            Assert.Equal("Lion Strike", GamedataManager.Instance.Gamedata.Abilities.FindByPK("lion_strike").GetLocalizedName());
            // Unknown ids and plain words pass through.
            Assert.Equal("Level ID_NO_SUCH_TEXT", loc.Localize("Level ID_NO_SUCH_TEXT"));

            // A language the game data does not list falls back to English.
            loc.SetLocale("fr");
            loc.LoadLanguage(() => { });
            Assert.Equal("en", LocalizationManager.Locale);
            Assert.Equal("Error", loc.Localize("ID_GLOBAL_ERROR"));

            // The debug locale shows the ids themselves.
            loc.SetLanguage("debug", () => { });
            Assert.Equal("ID_GLOBAL_ERROR", loc.Localize("ID_GLOBAL_ERROR"));
        }

        [Fact]
        public void MissingLocalizationSectionLeavesTheIds()
        {
            JObject data = JObject.Parse(Shipped);
            data.Remove("localization");
            Assert.True(GamedataManager.Instance.Load(data.ToString(), "v2", null, ""));
            // With no localization section, the Localize call below returns the id unchanged.
            Assert.Null(GamedataManager.Instance.Gamedata.Localization);

            LocalizationManager.Instance.SetLocale("en");
            LocalizationManager.Instance.LoadLanguage(() => { });
            Assert.Equal("ID_SET_1_STEP_11", LocalizationManager.Instance.Localize("ID_SET_1_STEP_11"));
        }

        [Fact]
        public void AfterLoginTheServersDataReplacesAnOlderCopy()
        {
            var server = GameServer.Server.Start(0);
            // The client's URI is global. It is saved here and restored in finally, so later tests
            // reach their own server.
            string uri = ClientManager.GetURI();
            try
            {
                ClientManager.SetURI(server.BaseUrl);
                new WindowsManager();
                var gm = GamedataManager.Instance;
                // An older copy than the server's: one constant differs.
                JObject older = JObject.Parse(Shipped);
                // Only max_chapters_available differs: 0 here, while the server's copy gives 1, so
                // the final value shows which copy won.
                older["constant"]["items"].First(t => (string)t["id"] == "max_chapters_available")["value"] = "0";
                // The older copy loads under the version "old", which differs from the server's
                // version.
                Assert.True(gm.Load(older.ToString(), "old", null, ""));

                ClientManager.Instance.Connect();
                bool ready = false;
                ClientManager.Instance.StartCoroutine(Ready(() => ready = true));
                // Waits for the Ready coroutine's flag. The version, hash and URL checks below
                // hold only once the subsystems report ready.
                Assert.True(Player.RunUntil(() => ready, 1000, 10), "subsystems not ready");

                JObject info = server.Gamedata.Info;
                Assert.Equal((string)info["version"], gm.Version);
                Assert.Equal((string)info["hash"], gm.Hash);
                Assert.Equal((string)info["url"], gm.gdUrl);
                Assert.Equal(1, gm.Gamedata.Constants.GetIntConstant("max_chapters_available"));
                Assert.Equal("Connecting to the server...", LocalizationManager.Instance.Localize("ID_SET_1_STEP_11"));
            }
            finally
            {
                server.Stop();
                ClientManager.SetURI(uri);
            }

            // The next start loads the downloaded copy it cached.
            Player.Reset();
            // A fresh Core with only ClientManager and GamedataManager. The gd- prefix tells the
            // cached download apart from the builtin data.
            new GameObject("Core").AddComponent<ClientManager>().gameObject.AddComponent<GamedataManager>();
            Assert.StartsWith("gd-", GamedataManager.Instance.Version);
        }

        /// <summary>
        /// Wraps the readiness wait so that a plain callback sets the flag RunUntil polls.
        /// </summary>
        static System.Collections.IEnumerator Ready(Action done)
        {
            yield return ClientManager.Instance.AreAllSubsystemsReady();
            done();
        }

        [Fact]
        public void LevelInfoListReadsItsLevels()
        {
            // Set before the component is added, and cleared again by Dispose.
            Setup.fromMenu = true;
            var levels = core.AddComponent<LevelInfoList>();
            Assert.Equal("enchanted_forest_merged_Bundle/enchanted_forest_merged", levels.GetLevelAsset("enchanted_forest_merged"));
            Assert.True(levels.levelInfoList["hubx_merged"].musicVolume > 0);
            // An unknown level gives an empty string, not null.
            Assert.Equal(string.Empty, levels.GetLevelAsset("no_such_level"));
        }
    }
}
