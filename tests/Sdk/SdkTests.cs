using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Cyletix.UnityNxSignal;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Sdk
{
    /// <summary>The analytics routes of the server stand-in on 127.0.0.1:port: an HttpListener handing each request to GameServer.Analytics.</summary>
    sealed class AnalyticsHost : IDisposable
    {
        readonly HttpListener listener = new();
        public GameServer.Analytics Analytics { get; }
        /// <summary>How many api/raw answers to cut off inside their body.</summary>
        public int CutRaw;

        public AnalyticsHost(int port, GameServer.Analytics analytics)
        {
            Analytics = analytics;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The thread is a background thread, so it does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                // GetContext blocks until a request arrives. Closing the listener in Dispose makes
                // it throw, which ends the loop and the thread.
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                // CutRaw counts down per api/raw request. With CutRaw = 1, the first api/raw
                // answer is cut and the next one reaches TryHandle.
                if (CutRaw > 0 && ctx.Request.Url.AbsolutePath.EndsWith("api/raw"))
                {
                    CutRaw--;
                    // The response declares 100 bytes, writes 1, then aborts. The SDK therefore
                    // gets a connection dropped inside the body rather than a status code.
                    ctx.Response.ContentLength64 = 100;
                    ctx.Response.OutputStream.Write(new byte[1]);
                    ctx.Response.Abort();
                    continue;
                }
                bool handled = Analytics.TryHandle(ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, body, out int status, out string response);
                ctx.Response.StatusCode = handled ? status : 404;
                ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes(response ?? ""));
                ctx.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    /// <summary>The NxSignal SDK through its own entry points (init, SendMessage) against the server stand-in.</summary>
    public class SdkTests : IDisposable
    {
        readonly int port;
        readonly string dataDir, confDir;
        readonly List<string> log = new();
        readonly string tag = Guid.NewGuid().ToString("N");
        AnalyticsHost host;

        public SdkTests()
        {
            // Port 0 lets the OS pick a free port, which is released again so HttpListener can
            // bind it. The same number goes into the SDK's config.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The SDK's shipped Resources (settings, config), also when the tests run from a build folder outside the repo.
            string resources = Path.GetFullPath(Path.Combine(SourceDir(), "..", "..", "002_CyletixUnityNxSignal", "Resources"));
            // Resources.Roots outlives the test instance, so the path is added only once across
            // tests.
            if (!Resources.Roots.Contains(resources)) Resources.Roots.Add(resources);

            string root = Path.Combine(Path.GetTempPath(), "sdk-test-" + tag);
            Application.SetPersistentDataPath(root);
            dataDir = Path.Combine(root, "CYLETIX-dev", "Data");
            confDir = Path.Combine(root, "CYLETIX-dev", "Conf");
            // The SDK's own setting: a stored config whose base URLs name this test's port (the shipped one says 5080).
            Directory.CreateDirectory(confDir);
            // The replace swaps the shipped port for this test's port, so the SDK's base URLs
            // reach AnalyticsHost.
            string shipped = ((TextAsset)Resources.Load("config")).text;
            File.WriteAllText(Path.Combine(confDir, "cyletix_conf.json"), shipped.Replace("127.0.0.1:5080", "127.0.0.1:" + port));

            // Log messages are kept so tests can match SDK error text. The list is locked because
            // Logged reads it while messages come in.
            Application.logMessageReceived += OnLog;
            host = new AnalyticsHost(port, new GameServer.Analytics(port));
        }

        static string SourceDir([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        void OnLog(string message, string stackTrace, LogType type)
        {
            lock (log) log.Add(message);
        }

        bool Logged(string text)
        {
            lock (log) return log.Any(m => m.Contains(text));
        }

        static bool WaitUntil(Func<bool> condition, int seconds)
        {
            // Polling uses wall-clock time every 50 ms; with 5 seconds that is about 100 checks
            // before it gives up with false.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        JObject Received()
        {
            // Only events whose s1 equals this test's tag count; the tag goes out as str_1, so
            // events from other tests are ignored.
            lock (host.Analytics.Events) return host.Analytics.Events.FirstOrDefault(e => (string)e["s1"] == tag);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            host.Dispose();
        }

        [Fact]
        public void ValidEvent_IsSavedThenPostedToRaw()
        {
            NxAnalytics.Instance.init(null, "dev", null); // api key from Resources/settings
            long sent = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            NxAnalytics.Instance.SendMessage("modeswitch", new Dictionary<string, object> { { "str_1", tag }, { "num_1", 2 } });

            // The event is first saved as one file in the data folder, then posted from there.
            Assert.True(WaitUntil(() => Directory.GetFiles(dataDir).Length == 1, 5), "event not saved");
            Assert.True(WaitUntil(() => Received() != null, 15), "event not received by api/raw");
            JObject ev = Received();
            Assert.Equal("modeswitch", (string)ev["et"]);
            Assert.Equal(2, (int)ev["n1"]);
            // The event's time is the second it was sent, not rounded to a float's step.
            Assert.InRange((double)ev["ts"], sent - 2, sent + 2);
            // The event carries the signature the SDK stored in sig.json in the config folder.
            Assert.Equal(File.ReadAllText(Path.Combine(confDir, "sig.json")), (string)ev["sig"]);
            // After a successful post, the saved file is removed.
            Assert.True(WaitUntil(() => Directory.GetFiles(dataDir).Length == 0, 5), "sent event's file not deleted");
        }

        [Theory]
        [InlineData("modeswitch", null, 3, "Attribute: str_1 not found for event: modeswitch")]
        [InlineData("modeswitch", "x", -1, "Value not allowed in event: modeswitch attribute: num_1 value: -1 min value: 0")]
        [InlineData("no_such_event", "x", 3, "Event not found: no_such_event")]
        public void BadEvent_IsRefusedBySdkValidation(string eventType, string str1, int num1, string error)
        {
            NxAnalytics.Instance.init("test-key", "dev", null);
            var values = new Dictionary<string, object> { { "num_1", num1 } };
            if (str1 != null) values["str_1"] = str1;
            NxAnalytics.Instance.SendMessage(eventType, values);

            // A refused event shows up only in the log. The short sleep gives the SDK time to
            // write a file if it were going to, and the data folder must stay empty.
            Assert.True(WaitUntil(() => Logged("[ERROR]" + error), 5), "no validation error logged");
            Thread.Sleep(200);
            Assert.Empty(Directory.GetFiles(dataDir));
        }

        [Fact]
        public void EventWithASignatureTheServerDidNotHandOut_IsRefused()
        {
            Directory.CreateDirectory(confDir);
            File.WriteAllText(Path.Combine(confDir, "sig.json"), "forged");
            NxAnalytics.Instance.init("test-key", "dev", null);
            NxAnalytics.Instance.SendMessage("fte", new Dictionary<string, object> { { "str_1", tag } });
            Assert.True(WaitUntil(() => Logged("api/raw"), 15), "no refused send");
            Assert.Null(Received());
            Assert.Single(Directory.GetFiles(dataDir));
        }

        [Fact]
        public void AnEventFileCutOffByAKilledWrite_StopsNoLaterEvent()
        {
            Directory.CreateDirectory(dataDir);
            File.WriteAllText(Path.Combine(dataDir, Guid.NewGuid() + ".json"), "{\"et\":\"fte\",");
            NxAnalytics.Instance.init("test-key", "dev", null);
            NxAnalytics.Instance.SendMessage("fte", new Dictionary<string, object> { { "str_1", tag } });
            Assert.True(WaitUntil(() => Received() != null, 15), "the event saved after the cut-off file was not sent");
        }

        [Fact]
        public void EventSavedWhileServerIsDown_IsSentWhenItAnswersAgain()
        {
            NxAnalytics.Instance.init("test-key", "dev", null);
            // Waiting for sig.json makes sure the SDK holds its signature before the host goes
            // away.
            Assert.True(WaitUntil(() => File.Exists(Path.Combine(confDir, "sig.json")), 5), "no signature");
            host.Dispose();

            NxAnalytics.Instance.SendMessage("fte", new Dictionary<string, object> { { "str_1", tag } });
            Assert.True(WaitUntil(() => Logged("api/raw"), 15), "no failed send");
            Assert.Single(Directory.GetFiles(dataDir));

            // The new host binds the same port and reuses the same Analytics, so Received sees
            // events from both hosts.
            host = new AnalyticsHost(port, host.Analytics);
            Assert.True(WaitUntil(() => Received() != null, 15), "event not sent after the server came back");
            Assert.Equal("fte", (string)Received()["et"]);
        }

        [Fact]
        public void AnAnswerCutOffInItsBodyIsAFailedSendAndTheEventGoesAgain()
        {
            NxAnalytics.Instance.init("test-key", "dev", null);
            host.CutRaw = 1;

            NxAnalytics.Instance.SendMessage("fte", new Dictionary<string, object> { { "str_1", tag } });

            Assert.True(WaitUntil(() => Received() != null, 20), "the event was not sent again after the cut answer");
            // CutRaw back at 0 shows the first answer was cut, so the received event came from a
            // later send.
            Assert.Equal(0, host.CutRaw);
        }
    }
}
