/*
 * Tests the statistics client against StubServer on a loopback port. Posts made before JoinWorker
 * must reach the server in the order they were posted, with the JSON field names the server
 * receives. Posts to a port with nothing listening must not stop JoinWorker from returning, and
 * the worker thread must be a background thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JALTEVO.StatisticsAPI;
using JALTEVO.StatisticsAPI.Model;
using JALTEVO.Stubs;
using Xunit;

namespace JALTEVO.Tests
{
    public class StatClientTests
    {
        /// <summary>
        /// A loopback port that nothing listens on at the time of the call.
        /// </summary>
        internal static ushort FreePort()
        {
            // Port 0 makes the system choose an unused port, read back from LocalEndpoint.
            // Stopping releases it for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ReactionsPostedBeforeJoinReachTheServerInOrder()
        {
            ushort port = FreePort();
            var server = new StubServer($"http://127.0.0.1:{port}/", ".");
            server.Start();
            var client = new JaltevoStatClient("127.0.0.1", port);

            client.PostLauncherDonateReaction(new LauncherDonateReaction { HasAccepted = true });
            client.PostLauncherUpdateReaction(new LauncherUpdateReaction { InstalledVersionId = "1.2-100", UpdateId = "1.3-200", HasAccepted = false });
            // Joining before Stop makes sure the server has taken both posts before Reactions is
            // read.
            client.JoinWorker();
            server.Stop();

            // The expected bodies fix the wire names accepted, installed_id and update_id, and the
            // donate reaction must come first, as it was posted.
            Assert.Equal(new[]
            {
                (StubServer.TelemetryPath + "donate_reaction", "{\"accepted\":true}"),
                (StubServer.TelemetryPath + "update_reaction", "{\"installed_id\":\"1.2-100\",\"update_id\":\"1.3-200\",\"accepted\":false}")
            }, server.Reactions.ToArray());
        }

        [Fact]
        public async Task FailedPostsDoNotEndTheWorker()
        {
            // No server is started, so every post from this client fails to connect.
            var client = new JaltevoStatClient("127.0.0.1", FreePort());

            client.PostLauncherDonateReaction(new LauncherDonateReaction { HasAccepted = true });
            client.PostLauncherDonateReaction(new LauncherDonateReaction { HasAccepted = false });

            // The test passes only if JoinWorker returns within 30 seconds after both failures.
            // Otherwise WaitAsync throws a TimeoutException.
            await Task.Run(client.JoinWorker).WaitAsync(TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void WorkerDoesNotKeepTheHostAlive()
        {
            var client = new JaltevoStatClient("127.0.0.1", FreePort());
            // Renaming the private workerThread field makes GetField return null and this line
            // throw.
            var worker = (Thread)typeof(JaltevoStatClient).GetField("workerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);

            Assert.True(worker.IsBackground);
            client.JoinWorker();
        }
    }
}
