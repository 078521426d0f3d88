using System;
using JALTEVO.StatisticsAPI.Model;
using System.Net.Http;
using System.Text.Json;
using System.Net.Http.Json;
using System.Collections.Concurrent;
using System.Threading;

namespace JALTEVO.StatisticsAPI
{
    public class JaltevoStatClient
    {
        private readonly HttpClient httpClient = new HttpClient();

        private readonly string hostname;
        private readonly ushort port;

        public JaltevoStatClient(string hostname, ushort port)
        {
            this.hostname = hostname;
            this.port = port;

            this.workerThread = new Thread(
                () =>
                {
                    // Checked only between jobs, so a job already running finishes first.
                    while (!this.stopWork)
                    {
                        try
                        {
                            // Take blocks until a job is queued. Any exception from a job is
                            // swallowed so that one failing job does not end the loop.
                            this.workerJobQueue.Take()();
                        }
                        catch (Exception) { }
                    }
                }
            );
            this.workerThread.Start();
        }

        public void KillWorker()
        {
            this.stopWork = true;
            // Adds a no-op job so the blocking Take returns and the loop can see the stop flag;
            // without it the worker could wait forever on an empty queue.
            this.workerJobQueue.Add(() => { });
        }

        /// <summary>
        /// Stops the worker, then blocks the caller until the worker thread exits.
        /// </summary>
        public void JoinWorker()
        {
            this.KillWorker();
            this.workerThread.Join();
        }

        private readonly BlockingCollection<Action> workerJobQueue = new
            BlockingCollection<Action>();

        private readonly Thread workerThread;
        private bool stopWork = false;

        public static readonly int CurrentApiVersion = 1;

        public void PostLauncherDonateReaction(LauncherDonateReaction reaction)
        {
            // The job only starts the POST. The returned task is not awaited, so the worker moves
            // on before the server replies.
            this.workerJobQueue.Add(() =>
                this.httpClient.PostAsJsonAsync(
                    $"http://{this.hostname}:{this.port}/api/jaltevo/v{CurrentApiVersion}/telemetry/launcher/donate_reaction",
                    reaction
                )
            );
        }
        public void PostLauncherUpdateReaction(LauncherUpdateReaction reaction)
        {
            this.workerJobQueue.Add(() =>
                this.httpClient.PostAsJsonAsync(
                    $"http://{this.hostname}:{this.port}/api/jaltevo/v{CurrentApiVersion}/telemetry/launcher/update_reaction",
                    reaction
                )
            );
        }
    }
}
