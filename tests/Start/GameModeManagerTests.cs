/*
 * Checks when GameModeManager.SetMode actually loads a mode. The test object carries the asset,
 * telemetry and mode managers, and one registered prefab holds CountingMode. Every switch is
 * followed by 120 frames so the mode's coroutines can finish. The static load counter then shows
 * whether that switch ran a load.
 */
using System;
using System.Collections;
using System.IO;
using BELNEZA;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Start
{
    /// <summary>A mode that counts its loads and fades at once.</summary>
    public class CountingMode : GameMode
    {
        /// <summary>
        /// Static, so every CountingMode instance adds to one shared count. The constructor sets it
        /// back to zero, so each test counts only its own loads.
        /// </summary>
        public static int Loads;
        public override IEnumerator OnLoad() { Loads++; yield break; }
        public override IEnumerator OnUnload() { yield break; }
        public override void OnReady() { }
        public override IEnumerator FadeIn() { yield break; }
        public override IEnumerator FadeOut() { yield break; }
    }

    /// <summary>GameModeManager's switch rules, on the prefabs Resources/GameMode/&lt;name&gt; as the host registers them.</summary>
    public class GameModeManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder and its
        /// persistent data never mixes with another test's.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
        readonly GameModeManager manager;

        public GameModeManagerTests()
        {
            // Clears objects and registrations left by an earlier test before this one creates
            // anything.
            Player.Reset();
            Application.SetPersistentDataPath(dir);
            var core = new GameObject("Core");
            core.AddComponent<AssetManager>();
            core.AddComponent<BELNEZA.Telemetry.TelemetryManager>();
            // The instance is not kept here. As WindowsManagerTests checks, constructing one makes
            // it WindowsManager.Instance, which the manager can then reach.
            new WindowsManager();
            manager = core.AddComponent<GameModeManager>();
            var prefab = GameObject.CreatePlaceholder("ProtoMode");
            // Only ProtoMode gets a prefab under GameMode/. BookMode has none, and the second test
            // relies on that.
            Resources.Register("GameMode/ProtoMode", prefab);
            prefab.AddComponent<CountingMode>();
            CountingMode.Loads = 0;
        }

        public void Dispose()
        {
            Player.Reset();
            // The folder stays in the temp folder: the analytics SDK's threads may still save this test's events into it.
        }

        void Switch(GameModeManager.GameModeType mode, bool force = false)
        {
            // Passes null for the two middle arguments. force decides whether a switch to the mode
            // already current goes ahead.
            manager.SetMode(mode, null, null, force);
            // The counting mode's coroutines end at once, so 120 frames is ample for load, fade
            // out and fade in to complete.
            Player.RunFrames(120);
        }

        [Fact]
        public void ARepeatSwitchIsSkippedUnlessForced()
        {
            Switch(GameModeManager.GameModeType.ProtoMode);
            Assert.Equal(1, CountingMode.Loads);
            Assert.Equal(GameModeManager.GameModeType.ProtoMode, manager.CurrentModeType);

            // A second unforced switch to the current mode is skipped, so the count stays 1.
            Switch(GameModeManager.GameModeType.ProtoMode);
            Assert.Equal(1, CountingMode.Loads);

            // A forced switch loads again: the count reaches 2 and the new GameModeObject still
            // carries CountingMode.
            Switch(GameModeManager.GameModeType.ProtoMode, force: true);
            Assert.Equal(2, CountingMode.Loads);
            Assert.NotNull(manager.GameModeObject.GetComponent<CountingMode>());
        }

        [Fact]
        public void AModeWithoutItsPrefabLeavesTheManagerBusy()
        {
            // BookMode has no registered prefab, so this switch never completes and the manager
            // stays mid-switch.
            Switch(GameModeManager.GameModeType.BookMode);
            // A later unforced switch is dropped while the manager is busy, so nothing loads.
            Switch(GameModeManager.GameModeType.ProtoMode);
            Assert.Equal(0, CountingMode.Loads);

            // Only a forced switch gets past the stuck one.
            Switch(GameModeManager.GameModeType.ProtoMode, force: true);
            Assert.Equal(1, CountingMode.Loads);
        }
    }
}
