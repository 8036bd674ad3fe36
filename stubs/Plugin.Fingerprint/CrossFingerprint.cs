// Stands in for Plugin.Fingerprint's sensor: the person's answer comes from TALVOTIA_FINGERPRINT, a result status such as Succeeded, Failed, Canceled or FallbackRequested; unset = no sensor.
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new SettingFingerprint();

        class SettingFingerprint : IFingerprint
        {
            /// <summary>
            /// The variable is read again on every call, so changing it takes effect at once; the
            /// real plugin asks the device's biometric hardware.
            /// </summary>
            static FingerprintAuthenticationResultStatus? Answer =>
                Enum.TryParse<FingerprintAuthenticationResultStatus>(Environment.GetEnvironmentVariable("TALVOTIA_FINGERPRINT"), true, out var status)
                    ? status
                    : (FingerprintAuthenticationResultStatus?)null;

            public Task<AuthenticationType> GetAuthenticationTypeAsync() =>
                Task.FromResult(Answer.HasValue ? AuthenticationType.Fingerprint : AuthenticationType.None);

            public Task<FingerprintAvailability> GetAvailabilityAsync() =>
                Task.FromResult(Answer.HasValue ? FingerprintAvailability.Available : FingerprintAvailability.NoSensor);

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration configuration)
            {
                var status = Answer ?? FingerprintAuthenticationResultStatus.NotAvailable;
                Console.WriteLine($"[fingerprint] {configuration.Title}: {configuration.Reason} -> {status}");
                return Task.FromResult(new FingerprintAuthenticationResult
                {
                    Status = status,
                    ErrorMessage = status == FingerprintAuthenticationResultStatus.Succeeded ? null : status.ToString()
                });
            }
        }
    }
}
