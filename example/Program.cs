/*
 * Runs one launcher session from the command line. It points the updater's static repository
 * addresses at the given address, switching to the private build root if one is given. It prints
 * the installed and published versions and each game-folder rule failure, then offers the update
 * and asks about a donation. Both answers go to the statistics client on the address's host and
 * port, and Main joins the client's worker before returning.
 */
using System;
using JALTEVO.StatisticsAPI;
using JALTEVO.StatisticsAPI.Model;
using JALTEVO.Updater;

namespace JALTEVO.Example
{
    /// <summary>
    /// Plays the launcher's part in a game folder: &lt;address&gt; [&lt;private build root&gt;].
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            JaltevoUpdater.UpdaterRepoRoot = args[0] + "main";
            JaltevoUpdater.GameFSRuleSetUrl = args[0] + "main/ruleset.json";
            var updater = new JaltevoUpdater();
            if (args.Length > 1)
            {
                updater.UsePrivateBuilds = true;
                updater.PrivateBuildRepoRoot = args[1];
            }

            var local = updater.GetLocalVersionMetadata();
            var remote = updater.GetRemoteVersionMetadata();
            Console.WriteLine($"Installed version: {(local is null ? "none" : local.ToString())}");
            Console.WriteLine($"Published version: {remote}");

            foreach (var failure in updater.FindGameFSIrregularities())
            {
                Console.WriteLine($"{failure.Record.Status}: {failure.Path}: {failure.Record.ActionMessage}");
            }

            var address = new Uri(args[0]);
            // The statistics client uses only the host and port of the same address, so one server
            // answers both updater and telemetry requests.
            var statClient = new JaltevoStatClient(address.Host, (ushort)address.Port);
            if (updater.LocalNeedsUpdating())
            {
                Console.WriteLine($"Update available: {updater.GetVersionArchiveLink()}");
                bool install = Ask("Install the update? (y/n) ");
                if (install)
                {
                    Console.WriteLine($"Installed version: {updater.UpdateLocalVersionMeta()}");
                }
                // The reaction is posted whether the answer is yes or no. InstalledVersionId is
                // read from the version taken before installing, so it is null when nothing was
                // installed.
                statClient.PostLauncherUpdateReaction(new LauncherUpdateReaction
                {
                    InstalledVersionId = local?.ToString(),
                    UpdateId = remote.ToString(),
                    HasAccepted = install
                });
            }
            else
            {
                Console.WriteLine("No update needed.");
            }

            statClient.PostLauncherDonateReaction(new LauncherDonateReaction { HasAccepted = Ask("Will you donate? (y/n) ") });
            // The client's worker runs on a background thread, so returning without this join
            // could end the process before the queued posts are sent.
            statClient.JoinWorker();
        }

        /// <summary>
        /// True only for an answer of y; end of input counts as no.
        /// </summary>
        private static bool Ask(string question)
        {
            Console.Write(question);
            // The comparison is exact after trimming, so Y or yes counts as no.
            return Console.ReadLine()?.Trim() == "y";
        }
    }
}
