// Stand-in for Plugin.Fingerprint.Abstractions (not served here): the biometric API the app calls.
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);

        Task<AuthenticationType> GetAuthenticationTypeAsync();

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }

    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }

    /// <summary>
    /// This stub has only Available and NoSensor, whereas the plugin's enum also has values such as
    /// NoFingerprint and Denied.
    /// </summary>
    public enum FingerprintAvailability
    {
        Available,
        NoSensor
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }

        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}
