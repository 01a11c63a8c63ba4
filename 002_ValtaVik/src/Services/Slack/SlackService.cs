using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Utilities;
using System.Text;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System.IO;

namespace ValtaVik.Services.Slack
{
    public class SlackService : ISlackService
    {
        private static string SLACK_UPLOAD_URI => Config.SlackUploadUrl;
        private static string SLACK_POST_URI => Config.SlackPostUrl;
        private static readonly ILog Log = new Log<SlackService>();
        private readonly string _token = "<SLACK_BOT_TOKEN>";

        public SlackService()
        {
        }

        /// <summary>
        /// The response is not checked, so a rejected message gives no error here; a failure to
        /// send throws to the caller.
        /// </summary>
        public async Task PostToChannel(string channel, string text)
        {
            var postData = new Dictionary<string, string>()
            {
                { "token", _token },
                { "channel", channel },
                { "text", text }
            };

            // A new HttpClient is made on every call and disposed when it ends.
            using var http = new HttpClient();
            var content = new FormUrlEncodedContent(postData);

            await http.PostAsync(SLACK_POST_URI, content);
        }

        /// <summary>
        /// The file is read into fileContent but the upload takes the path, so the file is read
        /// twice and an unreadable file fails before any request. Any failure is logged and gives
        /// false.
        /// </summary>
        public async Task<bool> UploadFilesToChannel(string channel, string filename, string filePath)
        {
            try
            {
                var fileContent = File.ReadAllText(filePath);

                var postData = new NameValueCollection()
                {
                    { "token", _token },
                    { "channels", channel },
                    { "filename", filename },
                };

                // Upload Document To Slack
                using var webClient = new WebClient();
                // The token, channel and file name go in the query string; only the file itself goes
                // in the multipart body.
                webClient.QueryString = postData;

                var uri = new System.Uri(SLACK_UPLOAD_URI);
                var uploadResult = await webClient.UploadFileTaskAsync(uri, filePath);
                // If the reply does not deserialize to an object, slackResponse is null and the check
                // below throws NullReferenceException, which the catch turns into false.
                var slackResponse = JsonConvert.DeserializeObject<SlackResponse>(Encoding.UTF8.GetString(uploadResult));
            
                if (!slackResponse.Success)
                    Log.Error("Failed to send logs to Slack: " + slackResponse.Error);
                else
                    Log.Info("Uploaded logs to Slack");

                return slackResponse.Success;
            }
            catch (Exception e)
            {
                Log.Error("Failed to send logs to Slack", e);
                return false;
            }
        }
    }
}
