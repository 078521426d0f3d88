/*
 * Version metadata in JSON form; ToString joins the version and a Unix-seconds timestamp.
 */
using System;
using System.Text.Json.Serialization;

namespace JALTEVO.Updater.Model
{
    public class UpdateVersionMetadata
    {
        [JsonPropertyName("ts")]
        public DateTime UpdateTS { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }

		public override string ToString()
		{
            // Values of Local or Unspecified kind convert using the machine's local offset.
            return $"{Version}-{((DateTimeOffset)UpdateTS).ToUnixTimeSeconds()}";
		}
	}
}
