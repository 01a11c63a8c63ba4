/*
 * Supplies the HttpClientHandler returned by GetInsecureHandler.
 */
using System.Net.Http;

namespace ValtaVik.Services.Utilities
{
    public interface IHttpClientHandlerFactory
    {
        HttpClientHandler GetInsecureHandler();
    }
}
