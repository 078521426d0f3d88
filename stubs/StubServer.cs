// Stand-in for the statistics server and the update repository, which can't be reached here:
// GET serves the files under a folder, POST to the two telemetry paths keeps and prints the reaction.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using JALTEVO.StatisticsAPI.Model;

namespace JALTEVO.Stubs
{
    public class StubServer
    {
        public static readonly string TelemetryPath = "/api/jaltevo/v1/telemetry/launcher/";

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        /// <summary>
        /// The reactions received, in order: the request's path and its JSON body as sent.
        /// </summary>
        public ConcurrentQueue<(string Path, string Body)> Reactions { get; } = new ConcurrentQueue<(string, string)>();

        public StubServer(string prefix, string folder)
        {
            this.folder = folder;
            this.listener.Prefixes.Add(prefix);
        }

        /// <summary>
        /// Usage: &lt;prefix&gt; &lt;folder&gt;, e.g. http://localhost:5080/ stubs/repo. Runs until ended.
        /// </summary>
        public static void Main(string[] args)
        {
            new StubServer(args[0], args[1]).Start();
            Console.WriteLine($"Serving {args[1]} at {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers requests one at a time on a background thread until Stop.
        /// </summary>
        public void Start()
        {
            this.listener.Start();
            new Thread(() =>
            {
                while (this.listener.IsListening)
                {
                    try
                    {
                        this.Handle(this.listener.GetContext());
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Stop();
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            byte[] reply = null;
            if (context.Request.HttpMethod == "POST"
                && (path == TelemetryPath + "donate_reaction" || path == TelemetryPath + "update_reaction"))
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                this.Reactions.Enqueue((path, body));
                Console.WriteLine($"{path} {body}");
                reply = JsonSerializer.SerializeToUtf8Bytes(new StatApiResult { Status = 200, Message = "Reaction recorded" });
                context.Response.ContentType = "application/json";
            }
            else if (context.Request.HttpMethod == "GET")
            {
                string file = Path.Combine(this.folder, path.TrimStart('/'));
                if (File.Exists(file))
                {
                    reply = File.ReadAllBytes(file);
                }
            }

            if (reply == null)
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                context.Response.OutputStream.Write(reply);
            }
            context.Response.Close();
        }
    }
}
