/*
 * Tests ClientManager's login, retries, error handling and request middleware against the
 * in-process game server, over both the socket and HTTP transports. The constructor resets the
 * error counter, clears the transport overrides, shortens the retry delay to one second, places a
 * probe beside ClientManager and registers the error dialog's prefab. Dispose restores the static
 * timeout and delay, because these fields are shared by every test. Failures are forced by
 * pointing the client at a port where nothing listens, or at a listener that takes connections and
 * never answers, and requests are watched through Middleware hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests.Client
{
    /// <summary>Stands where Setup stands (beside ClientManager) and notes the message ClientManager sends it.</summary>
    public class DataDownloadedProbe : MonoBehaviour
    {
        public int Calls;
        /// <summary>
        /// Counts each OnClientDataDownloaded message; a login is expected to send exactly one.
        /// </summary>
        void OnClientDataDownloaded() => Calls++;
    }

    /// <summary>A subsystem that registers itself the way the game's managers do.</summary>
    public class ProbeListener : ClientListener
    {
        public readonly List<ConnectionState> States = new();
        /// <summary>
        /// Records every state in order, so a test can check the whole sequence of a connect.
        /// </summary>
        public override void OnConnectionStateChange(ConnectionState state) => States.Add(state);
    }

    /// <summary>ClientManager, its services and the project's Client/RequestBuilder against the server stand-in, run
    /// in-process on a free port, frames driven by the stand-in Player.</summary>
    public class ClientTests : LoggedIn
    {
        readonly DataDownloadedProbe probe;
        /// <summary>
        /// Read at construction and written back in Dispose, since tests change these static
        /// defaults.
        /// </summary>
        readonly int timeoutMs = BELNEZA.Client.Client.DEFAULT_TIMEOUT_MS;
        readonly int retryDelay = BELNEZA.Client.Client.DEFAULT_DELAY_RETRY_SECONDS;

        public ClientTests() : base("client")
        {
            ClientErrorManager.ResetErrorCounter();
            Setup.ForceHTTP = Setup.ForceSocketIO = false;
            // One second keeps the waits between retries short enough for the retry tests.
            BELNEZA.Client.Client.DEFAULT_DELAY_RETRY_SECONDS = 1;
            // What Core and Setup put in place for the client: the managers it reaches and the window manager that shows
            // ClientErrorManager's dialog.
            probe = ClientObject(typeof(DataDownloadedProbe)).GetComponent<DataDownloadedProbe>();
            // The prefab must be registered before any error, or ClientErrorManager would have no
            // dialog to open.
            RegisterErrorDialog();
        }

        public override void Dispose()
        {
            // Restores the statics even when a test failed partway.
            BELNEZA.Client.Client.DEFAULT_TIMEOUT_MS = timeoutMs;
            BELNEZA.Client.Client.DEFAULT_DELAY_RETRY_SECONDS = retryDelay;
            Setup.ForceHTTP = Setup.ForceSocketIO = false;
            base.Dispose();
        }

        /// <summary>The dialog ClientErrorManager opens (UI/Windows/GenericPopupDialogue): a title, a message and one button,
        /// as the game's prefab has them.</summary>
        static void RegisterErrorDialog()
        {
            var prefab = new GameObject("GenericPopupDialogue");
            Resources.Register("ui_bundle/UI/Windows/GenericPopupDialogue", prefab);
            var alert = prefab.AddComponent<AlertController>();
            alert.Title = Child<TextMeshProUGUI>(prefab, "Title");
            alert.Message = Child<TextMeshProUGUI>(prefab, "Message");
            var button = Child<Button>(prefab, "Button");
            Child<TextMeshProUGUI>(button.gameObject, "Label");
            // The dialog's only button, with a Label child under it, becomes ActionButtons[0],
            // which the fatal error test clicks.
            alert.ActionButtons.Add(button);
        }

        /// <summary>
        /// Creates a named child with one component; SetParent with false keeps its local transform
        /// unchanged.
        /// </summary>
        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>The error dialog that is open, if any.</summary>
        static AlertController OpenDialog() => UnityEngine.Object.FindObjectOfType<AlertController>();

        [Fact]
        public void LoginAgainstTheServerFillsUserAndStat()
        {
            // Added before LogIn, so the listener sees the states from before the connect starts.
            var listener = client.gameObject.AddComponent<ProbeListener>();
            LogIn();

            GameServer.Player player = server.State.Player;
            Assert.Equal(player.Id, client.User.Id);
            Assert.Equal(player.Nickname, client.User.Nickname);
            Assert.Equal(player.Soft, (int)client.UserStat.SoftCurrency);
            Assert.Equal(player.Level, (int)client.UserStat.Level);
            // The login counts the day, so the calendar shown at login has day 1 to claim.
            Assert.Equal(1, client.User.MonthlyLogins);
            Assert.True(client.Client.Socket.IsOpen, "the login went over the socket");
            Assert.Equal(1, probe.Calls);
            // A fresh login goes from DISCONNECTED through CONNECTING to CONNECTED, in that order.
            Assert.Equal(new[] { ConnectionState.DISCONNECTED, ConnectionState.CONNECTING, ConnectionState.CONNECTED }, listener.States);
            // Client and server clocks agree to within five seconds either way.
            Assert.InRange(client.GetUTCTime() - GameServer.State.Now(), -5, 5);

            bool ready = false;
            // AreAllSubsystemsReady is yielded inside a coroutine, and the flag is polled until it
            // completes.
            client.StartCoroutine(Ready(() => ready = true));
            Assert.True(Pump(() => ready));

            // The next start logs in with the saved access token as the same user.
            string firstId = client.User.Id;
            // After the disconnect the client is no longer ready, so the second LogIn runs the
            // full login again.
            client.Disconnect(false);
            Assert.False(client.IsClientReady);
            LogIn();
            Assert.Equal(firstId, client.User.Id);
            // The second login downloads the data again, so the probe counts 2.
            Assert.Equal(2, probe.Calls);
            // A second login on the same day does not count the day again.
            Assert.Equal(1, client.User.MonthlyLogins);
        }

        System.Collections.IEnumerator Ready(Action done)
        {
            yield return client.AreAllSubsystemsReady();
            done();
        }

        [Fact]
        public void AFailedRequestIsRetriedUpToMaxAttemptsAndEndsInTheErrorPath()
        {
            LogIn();
            var attempts = new List<string>();
            // Only /user/stat is recorded, so each retry of the one call adds one entry.
            client.Client.Middleware.BeforeRequest(req => { if (req.Path == "/user/stat") attempts.Add(req.Path); });

            // Nothing listens there any more: every attempt fails to connect.
            Setup.ForceHTTP = true;
            // FreePort returns a port whose listener was just stopped, so every connect there is
            // refused.
            client.Client.URI = "http://127.0.0.1:" + FreePort();
            ResponseError error = null;
            bool called = false;
            client.UserService.GetUserStat(err => { called = true; error = err; });

            Assert.True(Pump(() => called, 20));
            // The call is tried exactly MAX_ATTEMPTS times before its callback runs.
            Assert.Equal(BELNEZA.Client.Client.MAX_ATTEMPTS, attempts.Count);
            Assert.Equal("ID_ERROR_CONNECTION_NOT_AVAIL", error.message);
            Assert.True(error.fatal);
            Assert.True(ClientErrorManager.FatalErrorActive, "ClientErrorManager took the fatal error");
            Assert.False(client.IsClientReady, "the session ended");
            AlertController dialog = OpenDialog();
            Assert.NotNull(dialog);
            Assert.Equal(LocalizationManager.Instance.Localize("ID_ERROR_CONNECTION_NOT_AVAIL"), dialog.Message.text);

            // Continue takes the game back to the title screen, which signs in again.
            dialog.ActionButtons[0].onClick.Invoke();
            Assert.False(ClientErrorManager.FatalErrorActive);
            Assert.True(global::UI.TitleScreenController.autoLogin);
        }

        [Fact]
        public void ARequestThatTimesOutIsRetriedWithLongerTimeouts()
        {
            LogIn();
            // A server that takes the connection and never answers.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var held = new List<TcpClient>();
            silent.BeginAcceptTcpClient(Accept, null);
            // Keeps every accepted connection open without answering and asks for the next one;
            // once the listener is stopped, the disposed or socket error ends the loop.
            void Accept(IAsyncResult ar)
            {
                try { lock (held) held.Add(silent.EndAcceptTcpClient(ar)); silent.BeginAcceptTcpClient(Accept, null); }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException) { }
            }

            try
            {
                // 300 ms makes each timed-out attempt short.
                BELNEZA.Client.Client.DEFAULT_TIMEOUT_MS = 300;
                Setup.ForceHTTP = true;
                client.Client.URI = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
                var attempts = new List<DateTime>();
                client.Client.Middleware.BeforeRequest(req => { if (req.Path == "/user/stat") attempts.Add(DateTime.UtcNow); });
                ResponseError error = null;
                bool called = false;
                client.UserService.GetUserStat(err => { called = true; error = err; });

                Assert.True(Pump(() => called, 20));
                Assert.Equal(BELNEZA.Client.Client.MAX_ATTEMPTS, attempts.Count);
                Assert.Equal(ResponseError.TimedOut().message, error.message);
                Assert.True(ClientErrorManager.FatalErrorActive);
                // Each retry waits retryDelaySeconds * attempt after a time-out that grows by TIMEOUT_ATTEMPT_FACTOR.
                Assert.True(attempts[2] - attempts[1] > attempts[1] - attempts[0]);
            }
            finally
            {
                // Stopping the listener and closing the held connections ends the accept loop and
                // frees the port.
                silent.Stop();
                lock (held) held.ForEach(c => c.Close());
            }
        }

        /// <summary>
        /// Runs once over the socket and once over HTTP, so both transports are checked.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AServerErrorReachesTheCallbackAsAResponseError(bool http)
        {
            LogIn();
            Setup.ForceHTTP = http;
            ResponseError error = null;
            bool called = false;
            // A name with a space and "!" is refused with a 400 error that is not fatal.
            client.UserService.SetNickname("no spaces!", err => { called = true; error = err; });

            Assert.True(Pump(() => called));
            Assert.NotNull(error);
            Assert.Equal(400, error.statusCode);
            Assert.Equal("ID_17_USERNAME_INVALID_TEXT", error.message);
            Assert.False(error.fatal);
            Assert.False(ClientErrorManager.FatalErrorActive);
            // The refused change leaves the guest nickname unchanged.
            Assert.StartsWith("Guest#", client.User.Nickname);

            called = false;
            client.UserService.SetNickname("Dorothy", err => { called = true; error = err; });
            Assert.True(Pump(() => called));
            Assert.Null(error);
            // An accepted name gets "#" and the player's tag appended.
            Assert.Equal("Dorothy#" + server.State.Player.Tag, client.User.Nickname);
        }

        [Fact]
        public void AGetOverHttpCarriesItsBodyInTheQueryEvenWithAFieldLeftNull()
        {
            LogIn();
            Setup.ForceHTTP = true;
            List<BELNEZA.Client.Model.Campaign> nodes = null;
            bool called = false;
            // The body's potions list is left null, as the campaign map leaves it.
            client.CampaignService.GetNodes(new CampaignInfo { Chapter = 0, Difficulty = 1 }, (err, res) => { called = true; nodes = res; });

            Assert.True(Pump(() => called), "the request never came back");
            Assert.Equal(0, nodes.Single().Chapter);
            Assert.NotEmpty(nodes.Single().Nodes);
        }

        [Fact]
        public void MiddlewareRunsBeforeAndAfterRequests()
        {
            LogIn();
            var order = new List<string>();
            BaseResponseWrapper seen = null;
            int softSeenByCallback = 0;
            client.Client.Middleware
                .BeforeRequest(req => order.Add("before " + req.Path))
                .AfterResponse((err, res) => { order.Add("after"); seen = res; });
            // The value is set under the lock, so the next stat response carries 777.
            lock (server.State) server.State.Player.Soft = 777;

            bool called = false;
            client.UserService.GetUserStat(err =>
            {
                order.Add("callback");
                softSeenByCallback = client.UserStat.SoftCurrency;
                called = true;
            });

            Assert.True(Pump(() => called));
            // The before hook runs first, the after hook second and the callback last.
            Assert.Equal(new[] { "before /user/stat", "after", "callback" }, order);
            Assert.Equal(777, (int)seen.stat.SoftCurrency);
            // The stat is applied before the callback runs, so the callback already reads 777.
            Assert.Equal(777, softSeenByCallback);
        }

        /// <summary>
        /// Binds port 0, reads the port the system gave and stops at once, leaving that port with
        /// nothing listening.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
