/*
 * Generic POST contract; S is contravariant and R is the awaited result.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace ValtaVik.Services.Utilities
{
    public interface IHttpClient<in S, R>
    {
        Task<R> Post(S request);
    }
}
