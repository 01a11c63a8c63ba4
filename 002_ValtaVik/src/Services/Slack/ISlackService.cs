/*
 * Posts text to a named channel and uploads a file there, reporting upload success.
 */
using System.Threading.Tasks;

namespace ValtaVik.Services.Slack
{
    public interface ISlackService
    {
        Task PostToChannel(string channel, string text);
        Task<bool> UploadFilesToChannel(string channel, string filename, string filePath);
    }
}
