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
            // A background thread, so a host that exits without KillWorker is not kept alive;
            // JoinWorker lets the queued jobs finish first.
            this.workerThread.IsBackground = true;
            this.workerThread.Start();
        }

        public void KillWorker()
        {
            // Queues a job that sets the stop flag, so the jobs queued before it run first and the
            // blocking Take returns even on an empty queue.
            this.workerJobQueue.Add(() => { this.stopWork = true; });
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
            // The job waits for the POST, so the worker moves on only once the server replied.
            this.workerJobQueue.Add(() =>
                this.httpClient.PostAsJsonAsync(
                    $"http://{this.hostname}:{this.port}/api/jaltevo/v{CurrentApiVersion}/telemetry/launcher/donate_reaction",
                    reaction
                ).Wait()
            );
        }
        public void PostLauncherUpdateReaction(LauncherUpdateReaction reaction)
        {
            this.workerJobQueue.Add(() =>
                this.httpClient.PostAsJsonAsync(
                    $"http://{this.hostname}:{this.port}/api/jaltevo/v{CurrentApiVersion}/telemetry/launcher/update_reaction",
                    reaction
                ).Wait()
            );
        }
    }
}
