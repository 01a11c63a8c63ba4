using System.Net.Http;

namespace ValtaVik.Services.Utilities
{
    /// <summary>
    /// Hands out JSON clients that share one HttpClient, which is safe to use from several threads.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private readonly HttpClient _httpClient = new HttpClient();

        public IHttpClient<S, R> GetHttpClient<S, R>(string uri)
        {
            return new JsonHttpClient<S, R>(_httpClient, uri);
        }
    }
}
