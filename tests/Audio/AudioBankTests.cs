/*
 * Opens the hub's mailbox and checks that a live AudioEmitter holds the hub_mailbox event from
 * AudioManager's banks. It then switches the music to the arena's track and back, checking each
 * switch by the name of the current music event.
 */
using System.Linq;
using Tests.Screens;
using UI;
using Xunit;

namespace Tests.Audio
{
    public class AudioBankTests : HostStart
    {
        [Fact]
        public void TheMailboxButtonPlaysItsSoundFromTheHubsBank()
        {
            Find<HubContainerController>().OpenMailbox();

            AudioEvent mailbox = AudioManager.Instance.AudioBanks["hub_mailbox"];
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioEmitter>(), e => e.m_AudioEvent == mailbox);
        }

        [Fact]
        public void TheMusicChangesTrackForABattleAndBackForTheHub()
        {
            LevelInfoList.LevelInfo hub = LevelInfoList.Instance.levelInfoList["Hubx_merged"], arena = LevelInfoList.Instance.levelInfoList["pvp_arena_merged"];
            // The event's name is compared by suffix against the level's defaultMusic, so the
            // hub's track must already be playing when the test begins.
            Assert.EndsWith(hub.defaultMusic, AudioManager.Instance.GetMusicAudioEvent().name);

            // The level music a battle plays as it starts (BattleManager.PlayLevelMusic), then the hub's as it opens again
            // (HubContainerController.Init).
            AudioManager.Instance.PlayMusic(arena.defaultMusic, arena.musicVolume);
            // Pump keeps polling the current music event rather than checking it once, so the test
            // waits until PlayMusic's switch shows.
            Assert.True(Pump(() => AudioManager.Instance.GetMusicAudioEvent().name.EndsWith(arena.defaultMusic)), "the battle's music did not start");
            AudioManager.Instance.PlayMusic(hub.defaultMusic, hub.musicVolume);
            Assert.True(Pump(() => AudioManager.Instance.GetMusicAudioEvent().name.EndsWith(hub.defaultMusic)), "the hub's music did not come back");
        }
    }
}
