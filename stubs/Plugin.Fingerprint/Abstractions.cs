// Stands in for Plugin.Fingerprint's abstractions: the biometric sensor's interface, request and result.
using System.Threading.Tasks;

namespace Plugin.Fingerprint.Abstractions
{
    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }

    /// <summary>
    /// This stub has only two outcomes; the real enum also names why a sensor cannot be used, such
    /// as a missing permission.
    /// </summary>
    public enum FingerprintAvailability
    {
        Available,
        NoSensor
    }

    // The caller maps these by value onto its own status: keep the members and their order.
    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
        Denied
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

        public string CancelTitle { get; set; }

        public string FallbackTitle { get; set; }

        public bool AllowAlternativeAuthentication { get; set; }

        public bool ConfirmationRequired { get; set; }
    }

    /// <summary>
    /// Unlike the real result, this one has no Authenticated flag, so test Status for Succeeded.
    /// </summary>
    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }

        public string ErrorMessage { get; set; }
    }

    public interface IFingerprint
    {
        Task<AuthenticationType> GetAuthenticationTypeAsync();

        Task<FingerprintAvailability> GetAvailabilityAsync();

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration configuration);
    }
}
