using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.FTE;
using BELNEZA.FTE.UI;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Misc
{
    /// <summary>Notes the messages a reward chest gets from its FX listener, and the end of the effect it listens to.</summary>
    public class ChestProbe : MonoBehaviour
    {
        public readonly List<string> Messages = new List<string>();
        public readonly List<float> Times = new List<float>();
        void OnChestFall() => Note("fall");
        void OnChestOpened() => Note("open");
        void OnFXEvent(FXBase.FXEventPayload payload) { if (payload.EventType == FXBase.FXEventType.END && !Messages.Contains("end")) Note("end"); }
        void Note(string message) { Messages.Add(message); Times.Add(Time.time); }
    }

    /// <summary>Quests, the tutorial's checkpoints, options and audio, FX, the mailbox and the leaderboards through the
    /// game's managers, services and screens, against the server stand-in run in-process, with the managers Core and
    /// Setup put in place.</summary>
    public class MiscTests : LoggedIn
    {
        public MiscTests() : base("misc")
        {
            StartGame();
        }

        public override void Dispose()
        {
            FtueManager.Instance.Destroy();
            base.Dispose();
        }

        /// <summary>A start of the game on a fresh device: the managers Setup adds, the audio mixer asset, the login and the
        /// gifts MainMode asks for when it logs in.</summary>
        void StartGame()
        {
            FtueManager.Instance.Destroy();
            Player.Reset();
            // A listener destroyed by the reset after the FX manager asks FXManager.Instance for a new one, which the reset
            // then leaves out of the player loop; it goes now, so that the next FXManager.Instance is a live one.
            UnityEngine.Object.DestroyImmediate(FXManager.Instance.gameObject);
            Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "misc-test-" + Guid.NewGuid().ToString("N")));
            ClientErrorManager.FatalErrorActive = false;
            Setup.fromMenu = true;
            GameplayUtility.Initialize();

            // The mixer of audio_bundle: one category per AudioManager.AudioType, in that order.
            var mix = GameObject.CreatePlaceholder("audio_mix");
            Resources.Register("audio_bundle/audio_mix", mix);
            mix.AddComponent<AudioMix>().AudioCategories = Enumerable.Range(0, 5).Select(i => new AudioCategory()).ToArray();

            ClientObject(typeof(GamedataManager), typeof(AudioManager), typeof(AnalyticsManager), typeof(BELNEZA.Telemetry.TelemetryManager), typeof(AchievementsManager),
                typeof(SettingsManager), typeof(InventoryManager), typeof(CharacterManager), typeof(ProductsManager));
            LogIn();
            bool ready = false;
            client.StartCoroutine(Ready(() => ready = true));
            Assert.True(Pump(() => ready), "the subsystems did not get ready");
            Assert.NotNull(Await<List<Gift>>(done => client.GiftService.GetGifts((err, gifts) => done(gifts))));
        }

        IEnumerator Ready(Action done)
        {
            yield return client.AreAllSubsystemsReady();
            done();
        }

        static bool Notified(NotificationType type, string id) => NotificationsManager.Instance.GetNotificationsForType(type)?.ContainsKey(id) == true;

        /// <summary>A screen's prefab, registered as an asset so that nothing on it wakes before it is opened.</summary>
        static T Prefab<T>(string path) where T : Component
        {
            var prefab = GameObject.CreatePlaceholder(path.Substring(path.LastIndexOf('/') + 1));
            Resources.Register(path, prefab);
            return prefab.AddComponent<T>();
        }

        [Fact]
        public void CompletedDailyQuestIsClaimedOnceAndItsRewardAdded()
        {
            // A PvP battle won today, as /match/complete records it.
            lock (server.State) Account.PvpWins++;
            AchievementsQuestsResponse quests = Await<AchievementsQuestsResponse>(done => client.AchievementService.GetAchievements((err, res) => done(res)));
            Achievement daily = quests.Quests.Single(q => q.Type == QuestType.DAILY).Achievements.Single(a => a.ID == "daily_pvp");
            Assert.True(daily.Completed);
            Assert.False(daily.Claimed);
            Assert.True(Notified(NotificationType.DAILY_QUESTS, "daily_pvp"));
            Achievement firstWin = quests.Achievements.Single(a => a.ID == "ach_first_win");
            Assert.False(firstWin.Completed);
            int prism = client.UserStat.PrismCurrency;
            int reward = GamedataManager.Instance.Gamedata.Achievements.FindByPK("daily_pvp").Rewards.Single(r => r.ConsumableType() == Consumables.Types.PrismCurrency).GetQuantity();

            Assert.Null(Await<ResponseError>(done => client.AchievementService.ClaimAchievement(daily, done)));
            Assert.Equal(prism + reward, (int)client.UserStat.PrismCurrency);
            Assert.Equal(Account.Prism, (int)client.UserStat.PrismCurrency);

            // Claimed once: a second claim, and the claim of an achievement not completed, are refused and grant nothing.
            Assert.NotNull(Await<ResponseError>(done => client.AchievementService.ClaimAchievement(daily, done)));
            Assert.NotNull(Await<ResponseError>(done => client.AchievementService.ClaimAchievement(firstWin, done)));
            Assert.Equal(prism + reward, Account.Prism);
            quests = Await<AchievementsQuestsResponse>(done => client.AchievementService.GetAchievements((err, res) => done(res)));
            Assert.True(quests.Quests.Single(q => q.Type == QuestType.DAILY).Achievements.Single(a => a.ID == "daily_pvp").Claimed);
            Assert.False(Notified(NotificationType.DAILY_QUESTS, "daily_pvp"));
        }

        [Fact]
        public void AnAchievementsGoButtonOpensThePlaceItNames()
        {
            client.gameObject.AddComponent<GameModeManager>();
            Program.RegisterGameModes();
            AchievementsQuestsResponse quests = Await<AchievementsQuestsResponse>(done => client.AchievementService.GetAchievements((err, res) => done(res)));
            Achievement daily = quests.Quests.Single(q => q.Type == QuestType.DAILY).Achievements.Single(a => a.ID == "daily_pvp");
            var layout = GameObject.CreatePlaceholder("3.1_Quest").AddComponent<BookAchievementsLayoutController>();

            layout.ShowDetails(daily);
            Assert.True(layout.GoButton.Button.interactable, "Go is disabled");
            layout.OnPressGo();
            Assert.True(Pump(() => GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.PVPMode), "Go did not open the PVP screen");
        }

        [Fact]
        public void TutorialCheckpointSavedIsSkippedOnTheNextStart()
        {
            FtueManager ftue = FtueManager.Instance;
            Assert.Equal("fte_battle_01", ftue.GetNextAvailableFTE("fte_battle"));
            ftue.StartFTE("fte_battle_01");
            Assert.True(ftue.InTutorial);

            // The player taps through the lines of the tutorial's dialog; the last one completes its checkpoint.
            for (int line = 0; line < GamedataManager.Instance.Gamedata.FTE.GetFTESequence("fte_battle_01").Count; line++)
            {
                FTEDialogController dialog = null;
                Assert.True(Pump(() => (dialog = UnityEngine.Object.FindObjectOfType<FTEDialogController>()) != null && dialog.ActiveTrigger), "no tutorial line " + line);
                dialog.OnTap();
            }
            Assert.True(Pump(() => Account.CompletedFte.Contains("fte_battle_01") && !ftue.InTutorial), "the checkpoint was not saved");

            // The next start, on a device that has not kept it: the server's settings skip the tutorial done.
            StartGame();
            Assert.Null(FtueManager.Instance.GetNextAvailableFTE("fte_battle"));
            Assert.Equal("fte_hub_01", FtueManager.Instance.GetNextAvailableFTE("fte"));
        }

        [Fact]
        public void MusicVolumeChangedInOptionsIsSavedAndAppliedByAudioManager()
        {
            // The options screen as the host registers it; the top bar opens it.
            Program.RegisterScreens();

            GameObject window = WindowsManager.Instance.OpenWindow("UI/18.0_Options/18.1_Options");
            OptionsController opened = window.GetComponent<OptionsController>();
            Player.RunFrames(2);
            Assert.Equal(1f, opened.musicSlider.value);

            opened.musicSlider.value = 0.25f;
            opened.OnMusicVolumeChanged();
            AudioCategory music = GameObject.Find("Audio_Mix").GetComponent<AudioMix>().AudioCategories[(int)AudioManager.AudioType.MUSIC];
            Assert.Equal(0.25f, music.VolumeScalar);
            Assert.Equal(0.25f, AudioManager.Instance.GetVolume(AudioManager.AudioType.MUSIC));

            opened.Close();
            Assert.True(Pump(() => Math.Abs(Account.MusicVolume - 0.25f) < 1e-6), "the volume was not saved");
            Assert.Equal(1f, Account.SfxVolume);
            // The graphics profiles the server picks carry ids the client knows.
            foreach (int ram in new[] { 1024, 4096 })
                Assert.NotEqual(-1, PlayerGFXLevel.GetGFXLevelFromProfile(Await<RenderProfile>(done => client.UserService.GetServerProfile(new DeviceConfig { Ram = ram }, (err, p) => done(p)))));
        }

        [Fact]
        public void FxEventFromTheDatabaseRunsItsTracksInOrder()
        {
            // A chest effect of the fx bundle: its first track opens the chest at 0.5 s, its second drops it at 0.2 s.
            var fx = Prefab<FX>("fx_bundle/EC/ec_test_chest");
            fx.length = 1f;
            fx.loop = false;
            foreach (var (id, time) in new[] { ("OpenChest", 0.5f), ("SpawnChest", 0.2f) })
            {
                var track = fx.gameObject.AddComponent<FXMessageTrack>();
                var e = ScriptableObject.CreateInstance<FXBroadcastMessageEvent>();
                e.messageEventId = id;
                e.TriggerTime = time;
                track.events.Add(e);
                fx.fxTrackList.Add(track);
            }
            var chest = new GameObject("RewardChest");
            var probe = chest.AddComponent<ChestProbe>();
            chest.AddComponent<FXRewardChestEventListener>();

            FX played = FXManager.Instance.LoadFX("ec_test_chest", chest);
            played.RegisterListener(chest);
            played.Play();
            Assert.True(Pump(() => probe.Messages.Contains("end")), "the effect did not end: " + string.Join(",", probe.Messages));

            Assert.Equal(new[] { "fall", "open", "end" }, probe.Messages);
            Assert.InRange(probe.Times[1] - probe.Times[0], 0.29f, 0.34f);
            Assert.True(Pump(() => played == null), "the effect was not destroyed");
        }

        [Fact]
        public void TheDaysLoginRewardIsClaimedFromTheMailboxsCalendar()
        {
            Program.RegisterScreens();
            WindowsManager.Instance.OpenWindow("UI/10.0_Mailbox/10_Mailbox", UILayer.POPUP).GetComponent<MailboxController>().OpenDailyLogin();
            DailyLoginController daily = null;
            Assert.True(Pump(() => (daily = UnityEngine.Object.FindObjectOfType<DailyLoginController>()) != null && daily.CellCount() > 0), "the calendar did not open");
            Player.RunFrames(5);

            daily.OnClaimReward();

            Assert.True(Pump(() => WindowsManager.Instance.IsWindowOpen("UI/9.0_Store/9.3_TreasureOpening")), "the day's reward was not revealed");
        }

        [Fact]
        public void GiftClaimedLeavesTheMailbox()
        {
            string uid = GameServer.MiscRoutes.Mail(server, "reward", "ID_10_MAIL", "ID_9_PRISMKEEPER_NAME", "",
                new[] { new KeyValuePair<string, int>("sc", 150), new KeyValuePair<string, int>("evo_pearl", 2) });
            int soft = client.UserStat.SoftCurrency;
            Program.RegisterScreens();

            // The hub's mail button opens the mailbox; the player opens the letter and claims it.
            MailboxController opened = WindowsManager.Instance.OpenWindow("UI/10.0_Mailbox/10_Mailbox", UILayer.POPUP).GetComponent<MailboxController>();
            MailboxWidgetController row = null;
            Assert.True(Pump(() => (row = UnityEngine.Object.FindObjectOfType<MailboxWidgetController>()) != null), "the gift is not listed");
            Assert.Equal(1, opened.CellCount());
            row.OnOpenMessage();
            LetterController letter = UnityEngine.Object.FindObjectOfType<LetterController>();
            letter.OnClaimGift();
            Assert.True(Pump(() => opened.NoMailObject.activeSelf), "the mailbox did not empty");

            Assert.Equal(0, opened.CellCount());
            Assert.Equal(soft + 150, (int)client.UserStat.SoftCurrency);
            Assert.Equal(2, InventoryManager.Instance.GetQuantity("evo_pearl"));
            Assert.Equal(2, Account.Recipes["evo_pearl"]);
            Assert.False(Notified(NotificationType.MAIL, uid));
            Assert.Empty(Await<List<Gift>>(done => client.GiftService.GetGifts((err, gifts) => done(gifts))));

            // Claimed once: the gift is no longer there to claim.
            var gift = new Gift { UID = uid, Items = new List<GiftItem>() };
            Assert.NotNull(Await<ResponseError>(done => client.GiftService.ClaimGift(gift, (err, res) => done(err))));
            Assert.Equal(2, Account.Recipes["evo_pearl"]);
        }

        [Fact]
        public void TheLeaderboardShowsHowFarEachUserMovedSinceTheLastLook()
        {
            lock (server.State) Account.Trophies = 0;
            // As LeaderboardScrollviewController takes each answer of the global list.
            var diff = new LeaderboardDiff();
            Func<List<UserLeaderboardInfo>> look = () =>
            {
                var list = Await<UserLeaderboardResponse>(done => client.GuildService.GetGlobalUserLeaderboard((err, res) => done(res))).TopLeaderboardList;
                diff.GetChangeForUsers(true, list, LeaderboardType.PVP);
                return list;
            };
            List<UserLeaderboardInfo> first = look();
            Assert.All(first, u => Assert.Equal(0, u.PositionChange));
            UserLeaderboardInfo top = first[0], me = first.Single(u => u.Id == Account.Nickname);
            Assert.True(me.Position > 1);
            // The PVP screen's season info ranks the player the same way.
            Assert.Null(Await<ResponseError>(client.UserService.GetPvpInfo));
            Assert.Equal(me.Position, PVPMainController.SeasonInfo.UserRank);

            lock (server.State) Account.Trophies = (int)top.Trophies + 1;
            List<UserLeaderboardInfo> second = look();
            Assert.Equal(me.Position - 1, second.Single(u => u.Id == Account.Nickname).PositionChange);
            Assert.Equal(-1, second.Single(u => u.Id == top.Id).PositionChange);
        }
    }
}
