namespace ValtaVik
{
    /// <summary>
    /// Addresses of every server the app calls. They are settings: each defaults to the stand-in
    /// server (stubs/SolroTor.Server) on 127.0.0.1 at its default port, and a test may point them
    /// at its own instance before the services that read them are created.
    /// </summary>
    public static class Config
    {
        private const string StandInServer = "http://127.0.0.1:5178/";

        /// <summary>
        /// Base of the market data and asset search addresses. Callers append paths such as
        /// "marketdata/query" directly, so it must end with '/'.
        /// </summary>
        public static string PriceDbServerBaseUrl { get; set; } = StandInServer;

        /// <summary>
        /// Receives pending sessions and actions, and answers with announcements and messages.
        /// </summary>
        public static string SessionUpdateUrl { get; set; } = StandInServer + "sessions/update";

        /// <summary>
        /// Validates store receipts and answers with the subscription state.
        /// </summary>
        public static string SubscriptionReceiptUpload { get; set; } = StandInServer + "receipts/upload";

        /// <summary>
        /// Opened in the browser from the subscription page; nothing is fetched by the app itself.
        /// </summary>
        public static string TermsOfServiceUrl { get; set; } = StandInServer + "terms";

        public static string PrivacyPolicyUrl { get; set; } = StandInServer + "privacy";

        /// <summary>
        /// Slack's chat.postMessage, which takes the token, channel and text as form fields.
        /// </summary>
        public static string SlackPostUrl { get; set; } = StandInServer + "slack/api/chat.postMessage";

        /// <summary>
        /// Slack's files.upload, which takes the token, channels and file name in the query string
        /// and the file as a multipart part.
        /// </summary>
        public static string SlackUploadUrl { get; set; } = StandInServer + "slack/api/files.upload";
    }
}
