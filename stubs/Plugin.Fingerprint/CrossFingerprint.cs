// Stand-in for Plugin.Fingerprint's CrossFingerprint (not served here): the device's biometric sensor.
// A headless device has none: not available, and an authentication fails, unless a test calls
// HeadlessFingerprint.SetSensor.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        /// <summary>The device's sensor; a <see cref="HeadlessFingerprint"/> unless a test sets another.</summary>
        public static IFingerprint Current { get; set; } = new HeadlessFingerprint();
    }

    public class HeadlessFingerprint : IFingerprint
    {
        readonly List<AuthenticationRequestConfiguration> _requests = new List<AuthenticationRequestConfiguration>();

        public AuthenticationType AuthenticationType { get; private set; } = AuthenticationType.None;

        public FingerprintAvailability Availability { get; private set; } = FingerprintAvailability.NoSensor;

        /// <summary>Whether the user passes an authentication prompt.</summary>
        public bool UserAuthenticates { get; private set; }

        /// <summary>Every authentication prompt shown so far, oldest first (a copy).</summary>
        public IReadOnlyList<AuthenticationRequestConfiguration> Requests
        {
            get { lock (_requests) return _requests.ToList(); }
        }

        /// <summary>
        /// Gives the device a sensor of the given type (None removes it), and says whether the
        /// user passes its prompts.
        /// </summary>
        public void SetSensor(AuthenticationType type, bool userAuthenticates)
        {
            AuthenticationType = type;
            Availability = type == AuthenticationType.None ? FingerprintAvailability.NoSensor : FingerprintAvailability.Available;
            UserAuthenticates = type != AuthenticationType.None && userAuthenticates;
        }

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) =>
            Task.FromResult(Availability == FingerprintAvailability.Available);

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false) =>
            Task.FromResult(Availability);

        public Task<AuthenticationType> GetAuthenticationTypeAsync() =>
            Task.FromResult(AuthenticationType);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            lock (_requests) _requests.Add(authRequestConfig);
            var passed = Availability == FingerprintAvailability.Available && UserAuthenticates && !cancellationToken.IsCancellationRequested;
            return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = passed });
        }
    }
}
