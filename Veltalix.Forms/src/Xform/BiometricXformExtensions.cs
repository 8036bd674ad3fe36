/*
 * Converts the fingerprint plugin's authentication result into the app's own result, keeping the
 * plugin's error message.
 */
using System;
using Veltalix.Forms.Model;
using Plugin.Fingerprint.Abstractions;

namespace Veltalix.Forms.Xform
{
    public static class BiometricXformExtensions
    {
        public static BiometricAuthenticationResult ToBiometricAuthenticationResult(this FingerprintAuthenticationResult xPlatformResult)
        {
            // The parse returns the plugin's own status again, and the cast then maps it by
            // underlying number. Each BiometricAuthenticationStatus member must therefore share
            // its numeric value with the matching plugin member.
            var status = (BiometricAuthenticationStatus)Enum.Parse(typeof(FingerprintAuthenticationResultStatus), xPlatformResult.Status.ToString());
            var errorMessage = xPlatformResult.ErrorMessage;
            return new BiometricAuthenticationResult(status, errorMessage);
        }
    }
}
