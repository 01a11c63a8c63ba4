/*
 * Maps a Slack API JSON reply: "ok" becomes Success and "error" becomes Error.
 */
using Newtonsoft.Json;

namespace ValtaVik.Services.Slack
{
    public class SlackResponse
    {
        [JsonProperty(PropertyName = "ok")]
        public bool Success { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }
    }
}
