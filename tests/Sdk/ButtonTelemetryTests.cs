using System.IO;
using System.Linq;
using Tests.Screens;
using UI;
using UnityEngine;
using Xunit;

namespace Tests.Sdk
{
    /// <summary>The game's telemetry through the SDK, from the hub the host starts.</summary>
    public class ButtonTelemetryTests : HostStart
    {
        [Fact]
        public void AHubButtonPressIsSentAsAButtonEvent()
        {
            ButtonBaseController button = Object.FindObjectsOfType<ButtonBaseController>().First(b => b.gameObject.activeInHierarchy && b.Button != null && b.Button.interactable);

            // The player's press and release: the release reports the press.
            button.OnPointerDown(null);
            button.OnPointerUp(null);

            // The SDK keeps the event for the analytics server (this test's SDK config names a closed port).
            string events = Path.Combine(Application.persistentDataPath, "CYLETIX-dev", "Data");
            bool Saved() => Directory.GetFiles(events).Select(File.ReadAllText).Any(e => e.Contains("\"button\"") && e.Contains(button.name));
            Assert.True(Pump(() => { System.Threading.Thread.Sleep(10); return Saved(); }, 500), "no button event was saved to be sent");
        }
    }
}
