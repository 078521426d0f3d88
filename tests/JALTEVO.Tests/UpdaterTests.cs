/*
 * Tests the updater against StubServer, which serves a repository folder created for each test.
 * The constructor builds a temporary root holding repo/main, repo/cb/latest and a game folder. It
 * makes the game folder the current directory and points the updater's static URLs at the server,
 * and Dispose undoes this. Each test writes repository files with Serve, then checks version
 * labels, links, the installed stamp, private builds or ruleset checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using JALTEVO.Stubs;
using JALTEVO.Updater;
using JALTEVO.Updater.GameFS;
using JALTEVO.Updater.Model;
using Xunit;

namespace JALTEVO.Tests
{
    /// <summary>
    /// Each test runs in a game folder of its own against the stand-in serving a repository folder of
    /// its own. The tests of this class change static state, so they run one at a time.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh temporary root.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory().FullName;
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// No trailing slash: the server prefix adds one, and the updater roots append /main.
        /// </summary>
        private readonly string address = $"http://127.0.0.1:{StatClientTests.FreePort()}";
        private readonly StubServer server;

        public UpdaterTests()
        {
            Directory.CreateDirectory(Path.Combine(this.root, "repo", "main"));
            Directory.CreateDirectory(Path.Combine(this.root, "repo", "cb", "latest"));
            Directory.CreateDirectory(Path.Combine(this.root, "game"));
            // Relative paths such as a.txt in the ruleset test land in the game folder, where the
            // updater's checks look.
            Directory.SetCurrentDirectory(Path.Combine(this.root, "game"));
            this.server = new StubServer(this.address + "/", Path.Combine(this.root, "repo"));
            this.server.Start();
            JaltevoUpdater.UpdaterRepoRoot = this.address + "/main";
            JaltevoUpdater.GameFSRuleSetUrl = this.address + "/main/ruleset.json";
        }

        public void Dispose()
        {
            this.server.Stop();
            // The process leaves the game folder before the whole root, game folder included, is
            // deleted.
            Directory.SetCurrentDirectory(this.previousDirectory);
            Directory.Delete(this.root, true);
        }

        private void Serve(string path, string content)
        {
            // The path is relative to repo, which the server maps URL paths onto, so
            // main/ruleset.json is served at address/main/ruleset.json.
            File.WriteAllText(Path.Combine(this.root, "repo", path), content);
        }

        [Fact]
        public void VersionLabelIsVersionAndUnixSeconds()
        {
            // 00:01:40 after the epoch is 100 seconds, so the label is 1.2-100.
            var meta = JsonSerializer.Deserialize<UpdateVersionMetadata>("{\"ts\":\"1970-01-01T00:01:40Z\",\"version\":\"1.2\"}");

            Assert.Equal("1.2-100", meta.ToString());
        }

        [Fact]
        public void LinksComeFromThePublicOrThePrivateRoot()
        {
            var updater = new JaltevoUpdater();
            Assert.Equal(this.address + "/main/JALTEVO.VersionMeta.json", updater.GetVersionMetaLink());
            Assert.Equal(this.address + "/main/JALTEVO.CurrentVersion.zip", updater.GetVersionArchiveLink());

            updater.UsePrivateBuilds = true;
            updater.PrivateBuildRepoRoot = "http://builds.test";
            // The private root gets /cb/latest/meta and /cb/latest/archive, unlike the public file
            // names under /main.
            Assert.Equal("http://builds.test/cb/latest/meta", updater.GetVersionMetaLink());
            Assert.Equal("http://builds.test/cb/latest/archive", updater.GetVersionArchiveLink());
        }

        [Fact]
        public void UpdateCycleRewritesTheInstalledStamp()
        {
            // The trailing NULs, space and CRLF after the JSON must not stop the stamp from being
            // read.
            this.Serve("main/JALTEVO.VersionMeta.json", "{\"ts\":\"2026-12-01T12:00:00Z\",\"version\":\"1.4\"}\0\0 \r\n");
            var updater = new JaltevoUpdater();

            // The game folder starts empty, so there is no installed stamp yet.
            Assert.Null(updater.GetLocalVersionMetadata());
            Assert.True(updater.LocalNeedsUpdating());
            // 2026-12-01T12:00:00Z is 1796126400 Unix seconds, which gives the label
            // 1.4-1796126400.
            Assert.Equal("1.4-1796126400", updater.UpdateLocalVersionMeta().ToString());
            Assert.Equal("1.4-1796126400", updater.GetLocalVersionMetadata().ToString());
            Assert.False(updater.LocalNeedsUpdating());

            // An older published stamp differs too, so it also asks for an update.
            this.Serve("main/JALTEVO.VersionMeta.json", "{\"ts\":\"2026-11-01T12:00:00Z\",\"version\":\"1.4\"}");
            Assert.True(updater.LocalNeedsUpdating());
        }

        [Fact]
        public void PrivateBuildsFetchTheClosedBetaStamp()
        {
            this.Serve("main/JALTEVO.VersionMeta.json", "{\"ts\":\"2026-12-01T12:00:00Z\",\"version\":\"1.4\"}");
            this.Serve("cb/latest/meta", "{\"ts\":\"2026-12-10T08:30:00Z\",\"version\":\"1.5-beta\"}");
            // Pointing the private root at the server makes the meta link address/cb/latest/meta,
            // served from repo/cb/latest/meta.
            var updater = new JaltevoUpdater { UsePrivateBuilds = true, PrivateBuildRepoRoot = this.address };

            Assert.Equal("1.5-beta", updater.GetRemoteVersionMetadata().Version);
        }

        [Fact]
        public void RuleSetFailsEachPathOnItsOwn()
        {
            // a.txt and b.txt exist in the game folder, and missing.txt does not.
            File.WriteAllText("a.txt", "");
            File.WriteAllText("b.txt", "");
            this.Serve("main/ruleset.json", @"[
                {""status"": 0, ""path"": ""a.txt"", ""additionalPaths"": [""missing.txt""], ""actionMessage"": ""m0""},
                {""status"": 1, ""path"": ""b.txt"", ""actionMessage"": ""m1""},
                {""status"": 2, ""path"": ""missing.txt"", ""actionMessage"": ""m2""},
                {""status"": 3, ""path"": ""missing.txt"", ""additionalPaths"": [""a.txt""], ""actionMessage"": ""m3""}
            ]");

            var failures = new JaltevoUpdater().FindGameFSIrregularities();

            // Tracing the rules: EnsureExists fails only for missing.txt, since a.txt exists. Warn
            // fails on b.txt because it exists. Status 2 on the absent missing.txt yields nothing.
            // DemandDeletion fails only for a.txt. Failures come per path, in rule order.
            Assert.Equal(new[]
            {
                (GameFSFileStatus.EnsureExists, "missing.txt", "m0"),
                (GameFSFileStatus.Warn, "b.txt", "m1"),
                (GameFSFileStatus.DemandDeletion, "a.txt", "m3")
            }, failures.Select(f => (f.Record.Status, f.Path, f.Record.ActionMessage)));
        }
    }
}
