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
    }
}
