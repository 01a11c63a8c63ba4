/*
 * Produces a typed POST client for a given URI.
 */
namespace ValtaVik.Services.Utilities
{
    public interface IHttpClientFactory
    {
        IHttpClient<S, R> GetHttpClient<S, R>(string uri);
    }
}
