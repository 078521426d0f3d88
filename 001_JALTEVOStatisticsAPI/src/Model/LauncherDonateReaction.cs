/*
 * Request body that PostLauncherDonateReaction posts; its flag serializes as JSON "accepted".
 */
using System.Text.Json.Serialization;

namespace JALTEVO.StatisticsAPI.Model
{
    public class LauncherDonateReaction
    {
        [JsonPropertyName("accepted")]
        public bool HasAccepted { get; set; }
    }
}
