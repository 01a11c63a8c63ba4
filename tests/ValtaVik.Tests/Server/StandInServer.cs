using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SolroTor.Server;
using StandInProgram = SolroTor.Server.Program;

namespace ValtaVik.Tests.Server
{
    /// <summary>
    /// One stand-in server (stubs/SolroTor.Server) for the whole test run, started in this process
    /// on a free port of 127.0.0.1 the first time a test asks for it. Starting it also points every
    /// address in ValtaVik.Config at it, so the app's own calls reach the same instance.
    /// </summary>
    public static class StandInServer
    {
        private static readonly Lazy<WebApplication> FirstApp = new Lazy<WebApplication>(Start);
        private static WebApplication _app;

        private static WebApplication App => _app ?? FirstApp.Value;

        /// <summary>
        /// Starts the server if needed and returns its base address, ending with '/'.
        /// </summary>
        public static string EnsureStarted()
        {
            return BaseUrl(App);
        }

        /// <summary>
        /// What the server has received so far (sessions, actions, Slack posts and uploads).
        /// </summary>
        public static Received Received => App.Services.GetRequiredService<Received>();

        /// <summary>
        /// Stops the server while the work runs, then starts it again at the same address.
        /// </summary>
        public static async Task OutageAsync(Func<Task> work)
        {
            var baseUrl = EnsureStarted();
            await App.StopAsync();
            try
            {
                await work();
            }
            finally
            {
                _app = StandInProgram.Start(baseUrl.TrimEnd('/'));
            }
        }

        private static WebApplication Start()
        {
            // Port 0 lets the system pick a free port; Urls then holds the one actually bound.
            var app = StandInProgram.Start("http://127.0.0.1:0");
            var baseUrl = BaseUrl(app);
            Config.PriceDbServerBaseUrl = baseUrl;
            Config.SessionUpdateUrl = baseUrl + "sessions/update";
            Config.SubscriptionReceiptUpload = baseUrl + "receipts/upload";
            Config.TermsOfServiceUrl = baseUrl + "terms";
            Config.PrivacyPolicyUrl = baseUrl + "privacy";
            Config.SlackPostUrl = baseUrl + "slack/api/chat.postMessage";
            Config.SlackUploadUrl = baseUrl + "slack/api/files.upload";
            return app;
        }

        private static string BaseUrl(WebApplication app)
        {
            return app.Urls.Single().TrimEnd('/') + "/";
        }
    }
}
