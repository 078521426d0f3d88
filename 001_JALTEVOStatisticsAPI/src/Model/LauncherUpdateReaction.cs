/*
 * Request body that PostLauncherUpdateReaction posts, sending two version id strings and an accept
 * flag under snake_case JSON keys.
 */
using System.Text.Json.Serialization;

namespace JALTEVO.StatisticsAPI.Model
{
    public class LauncherUpdateReaction
    {
        [JsonPropertyName("installed_id")]
        public string InstalledVersionId { get; set; }
        [JsonPropertyName("update_id")]
        public string UpdateId { get; set; }
        [JsonPropertyName("accepted")]
        public bool HasAccepted { get; set; }
    }
}
