/*
 * Decides whether the local install needs updating by comparing a version metadata JSON file on
 * disk with one fetched over HTTP, and checks game files against a rule list fetched from a fixed
 * URL. The link builders choose the public or private-build host from UsePrivateBuilds, and the
 * metadata methods fetch through them. Every network call blocks on .Result, using the one
 * HttpClient each instance holds.
 */
using System;
using System.Net.Http;
using System.IO;
using System.Text.Json;
using System.Net.Http.Json;
using System.Collections.Generic;
using JALTEVO.Updater.Model;
using JALTEVO.Updater.GameFS;

namespace JALTEVO.Updater
{
    public class JaltevoUpdater
    {
        public static string UpdaterRepoRoot = "https://updater-info.example/main";
        public static string GameFSRuleSetUrl = "https://ruleset.example/main/ruleset.json";
        public static readonly string VersionMetaFilename = "JALTEVO.VersionMeta.json";
        public static readonly string ReleaseArchiveFilename = "JALTEVO.CurrentVersion.zip";
        public static readonly string RemoteVersionMetaLink = $"/{VersionMetaFilename}";
        public static readonly string RemoteReleaseArchiveLink = $"/{ReleaseArchiveFilename}";
        public static readonly string RemoteClosedBetaVersionMetaLink = "/cb/latest/meta";
        public static readonly string RemoteClosedBetaVersionArchiveLink = "/cb/latest/archive";
        /// <summary>
        /// Relative, so it resolves against the process's current working directory, not the
        /// executable's folder.
        /// </summary>
        public static readonly string LocalVersionMetaPath = $"./{VersionMetaFilename}";


        public bool UsePrivateBuilds { get; set; }
        public string PrivateBuildRepoRoot { get; set; }


        private readonly HttpClient httpClient = new HttpClient();


        public JaltevoUpdater()
        {
            this.UsePrivateBuilds = false;
            this.PrivateBuildRepoRoot = "localhost";
        }


        /// <summary>
        /// Returns null when no local file exists; LocalNeedsUpdating treats that as out of date.
        /// </summary>
        public UpdateVersionMetadata GetLocalVersionMetadata()
        {
            if (!File.Exists(LocalVersionMetaPath))
            {
                return null;
            }

            string data = File.ReadAllText(LocalVersionMetaPath);
            return JsonSerializer.Deserialize<UpdateVersionMetadata>(data);
        }

        public UpdateVersionMetadata GetRemoteVersionMetadata()
        {
            // Blocking on .Result wraps request failures in an AggregateException.
            string data = httpClient.GetStringAsync(this.GetVersionMetaLink()).Result.Replace("\0", string.Empty).Trim();
            return JsonSerializer.Deserialize<UpdateVersionMetadata>(data);
        }

        public bool LocalNeedsUpdating()
        {
            UpdateVersionMetadata local = this.GetLocalVersionMetadata();
            UpdateVersionMetadata remote = this.GetRemoteVersionMetadata();

            // The remote fetch above runs first, so a network failure throws even when no local
            // file exists.
            if (local is null) return true;

            // Only timestamps are compared, so any difference, including an older remote
            // timestamp, counts as needing an update, and Version is ignored.
            return local.UpdateTS != remote.UpdateTS;
        }


        public IEnumerable<GameFSVerificationFailure> FindGameFSIrregularities()
        {
            var failures = new List<GameFSVerificationFailure>();
            // The rule URL is fixed and does not follow UsePrivateBuilds.
            var ruleSet = this.httpClient.GetFromJsonAsync<List<GameFSFileRecord>>(GameFSRuleSetUrl).Result;

            foreach (var rule in ruleSet)
            {
                // The main path is always checked, followed by any AdditionalPaths.
                List<string> pathChecks = new List<string>() { rule.Path };
                if (rule.AdditionalPaths != null)
                {
                    foreach (var path in rule.AdditionalPaths) pathChecks.Add(path);
                }

                foreach (var path in pathChecks)
                {
                    var exists = File.Exists(path);

                    // && binds tighter than ||: an EnsureExists rule fails when the file is
                    // missing, and a Warn rule fails when the file exists.
                    if (rule.Status == GameFSFileStatus.EnsureExists && !exists || rule.Status != GameFSFileStatus.EnsureExists && exists)
                    {
                        failures.Add(new GameFSVerificationFailure
                        {
                            Record = rule,
                            Path = path
                        });
                    }

                }
            }


            return failures;
        }


        /// <summary>
        /// Fetches the remote metadata again and writes it back in the same JSON shape, so
        /// GetLocalVersionMetadata can read it.
        /// </summary>
        public UpdateVersionMetadata UpdateLocalVersionMeta()
        {
            UpdateVersionMetadata remote = this.GetRemoteVersionMetadata();
            string data = JsonSerializer.Serialize(remote);
            File.WriteAllText(LocalVersionMetaPath, data);
            return remote;
        }

        public string GetVersionMetaLink()
        {
            if (this.UsePrivateBuilds)
            {
                // With the default root this gives "localhost/cb/latest/meta", with no scheme.
                return this.PrivateBuildRepoRoot + JaltevoUpdater.RemoteClosedBetaVersionMetaLink;
            }
            else
            {
                return JaltevoUpdater.UpdaterRepoRoot + JaltevoUpdater.RemoteVersionMetaLink;
            }
        }

        public string GetVersionArchiveLink()
        {
            if (this.UsePrivateBuilds)
            {
                return this.PrivateBuildRepoRoot + JaltevoUpdater.RemoteClosedBetaVersionArchiveLink;
            }
            else
            {
                return JaltevoUpdater.UpdaterRepoRoot + JaltevoUpdater.RemoteReleaseArchiveLink;
            }
        }


    }
}
