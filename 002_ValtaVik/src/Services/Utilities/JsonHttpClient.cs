/*
 * Each instance is bound to one address and to an HttpClient the caller provides and may share
 * with other instances. Post awaits without capturing the caller's context, so the code after each
 * await may run on any thread. The response is disposed before the method returns, once its body
 * has been read.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ValtaVik.Services.Utilities
{
    /// <summary>
    /// Posts the request as JSON and reads the response body as R; a non-success status throws.
    /// </summary>
    public class JsonHttpClient<S, R> : IHttpClient<S, R>
    {
        private readonly HttpClient _httpClient;
        private readonly string _uri;

        public JsonHttpClient(HttpClient httpClient, string uri)
        {
            _httpClient = httpClient;
            _uri = uri;
        }

        public async Task<R> Post(S request)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            using (var response = await _httpClient.PostAsync(_uri, content).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<R>(body);
            }
        }
    }
}
