/*
 * Status and message pair with no JsonPropertyName, so serializer naming sets its keys.
 */
namespace JALTEVO.StatisticsAPI.Model {
    public class StatApiResult {
        public int Status { get; set; }
        public string Message { get; set; }
    }
}
