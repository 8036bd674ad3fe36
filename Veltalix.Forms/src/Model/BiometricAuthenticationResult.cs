/*
 * Read-only result of a biometric check, made of its status and an error message.
 */
namespace Veltalix.Forms.Model
{
    public readonly struct BiometricAuthenticationResult
    {
        public BiometricAuthenticationStatus Status { get; }

        /// <summary>
        /// Derived, not stored: true only for Succeeded. Every other status gives false, whatever
        /// ErrorMessage holds.
        /// </summary>
        public bool Authenticated => this.Status == BiometricAuthenticationStatus.Succeeded;

        public string ErrorMessage { get; }

        public BiometricAuthenticationResult(BiometricAuthenticationStatus status, string errorMessage)
        {
            this.Status = status;
            this.ErrorMessage = errorMessage;
        }
    }
}
