/*
 * Lists the outcomes of a biometric authentication attempt, with Unknown as the first member and
 * so the default value of an unset field.
 */
namespace Veltalix.Forms.Model
{
    public enum BiometricAuthenticationStatus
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
}
