using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Model.Core;

namespace Veltalix.Forms.Service.Core
{
    public interface BiometricAgent
    {
        Task<BiometricAuthenticationType> GetSupportedAuthenticationType();

        Task<BiometricAuthenticationResult> PerformAuthentication(string message);

        Task<bool> IsBiometricSensorAvailable();

        Task<bool> CanStoreBiometricsChoice(Customer customer, BiometricsPreferences oldBiometricsPreferences, BiometricsPreferences newBiometricsPreferences);

        /// <summary>
        /// True when the device has a biometric sensor that can be used now.
        /// </summary>
        async Task<bool> CanPerformBiometricAuthentication() =>
            await GetSupportedAuthenticationType() != BiometricAuthenticationType.None;
    }
}
