/*
 * Data shapes for the JSON file ruleset and for each path that breaks one of its rules.
 */
namespace JALTEVO.Updater.GameFS
{
    public class GameFSFileRecord
    {
        public GameFSFileStatus Status { get; set; }
        public string Path { get; set; }
        public string[] AdditionalPaths { get; set; }
        public string ActionMessage { get; set; }
    }

    public class GameFSVerificationFailure
    {
        public GameFSFileRecord Record { get; set; }
        public string Path { get; set; }
    }

    public enum GameFSFileStatus
    {
        /// <summary>
        /// Only this status expects the file to be present; every other status flags a file that
        /// exists.
        /// </summary>
        EnsureExists = 0,
        Warn         = 1,
        RequestDeletion = 2,
        DemandDeletion = 3

    }
}
