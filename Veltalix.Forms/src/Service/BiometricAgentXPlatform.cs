/*
 * Connects the cross-platform fingerprint plugin to the app's own biometric model. It reports
 * which biometric kind the device can use, shows a confirmation prompt with localized titles, and
 * decides whether a changed biometrics preference may be saved. GetSupportedAuthenticationType
 * relies on IsBiometricSensorAvailable. CanStoreBiometricsChoice calls PerformAuthentication only
 * when biometric login is being switched on.
 */
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Xform;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using NGettext;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using BiometricAuthenticationType = Veltalix.Forms.Model.BiometricAuthenticationType;

namespace Veltalix.Forms.Service
{
    public class BiometricAgentXPlatform : BiometricAgent
    {
        private CatalogProvider CatalogProvider { get; }
        private IFingerprint Fingerprint { get; }
        private UtilizerProvider UtilizerProvider { get; }

        public BiometricAgentXPlatform(
            CatalogProvider catalogProvider,
            IFingerprint fingerprint,
            UtilizerProvider utilizerProvider)
        {
            CatalogProvider = catalogProvider;
            Fingerprint = fingerprint;
            UtilizerProvider = utilizerProvider;
        }

        /// <summary>
        /// Any plugin type other than fingerprint or face maps to None. A recognised type is still
        /// reported as None when the sensor's availability is anything other than Available.
        /// Declared virtual so subclasses can override it.
        /// </summary>
        public virtual async Task<BiometricAuthenticationType> GetSupportedAuthenticationType()
        {
            var supportedType = await Fingerprint.GetAuthenticationTypeAsync();

            var returnableAuthenticationType = BiometricAuthenticationType.None;

            if (supportedType == AuthenticationType.Fingerprint)
            {
                returnableAuthenticationType = BiometricAuthenticationType.Fingerprint;
            }
            else if (supportedType == AuthenticationType.Face)
            {
                returnableAuthenticationType = BiometricAuthenticationType.Face;
            }

            // The availability check runs only for a recognised type, so an unsupported device
            // makes no second plugin call.
            if (returnableAuthenticationType != BiometricAuthenticationType.None)
            {
                if (!await IsBiometricSensorAvailable())
                {
                    returnableAuthenticationType = BiometricAuthenticationType.None;
                }
            }

            return returnableAuthenticationType;
        }

        /// <summary>
        /// The message becomes the reason text under the localized title. Alternative
        /// authentication is turned off, so the fallback title has nothing to fall back to. The
        /// plugin result is converted by the ToBiometricAuthenticationResult extension.
        /// </summary>
        public async Task<BiometricAuthenticationResult> PerformAuthentication(string message)
        {
            // The titles are looked up from the local catalog on every call. With NGettext, a key
            // that has no translation is returned unchanged, so the Italian source strings appear
            // as they are.
            var strings = await CatalogProvider.GetLocalCatalog();

            var configuration = new AuthenticationRequestConfiguration(
                strings.GetString("Conferma Fingerprint per proseguire"),
                message)
            {
                CancelTitle = strings.GetString("Annulla"),
                FallbackTitle = strings.GetString("Usa Pin"),
                AllowAlternativeAuthentication = false,
                ConfirmationRequired = true
            };

            // This call goes through the static CrossFingerprint.Current instance, not the
            // injected Fingerprint.
            var authenticationResult = await CrossFingerprint.Current.AuthenticateAsync(configuration);

            return authenticationResult.ToBiometricAuthenticationResult();
        }

        public async Task<bool> IsBiometricSensorAvailable()
        {
            return await Fingerprint.GetAvailabilityAsync() == FingerprintAvailability.Available;
        }

        /// <summary>
        /// Returns whether the new preferences may be stored. A missing customer or missing old
        /// preferences gives false, and an unchanged choice gives true without a prompt.
        /// </summary>
        public async Task<bool> CanStoreBiometricsChoice(
            Customer customer,
            BiometricsPreferences oldBiometricsPreferences,
            BiometricsPreferences newBiometricsPreferences)
        {
            if (customer == null)
            {
                return false;
            }

            if (oldBiometricsPreferences == null)
            {
                return false;
            }

            var choiceRemainsTheSame = (
                oldBiometricsPreferences.DeniesUseOfBiometricLogin == newBiometricsPreferences.DeniesUseOfBiometricLogin &&
                oldBiometricsPreferences.ShouldUseBiometricLogin == newBiometricsPreferences.ShouldUseBiometricLogin);

            if (choiceRemainsTheSame)
            {
                return true;
            }

            var didSucceed = true;

            // Only a switch to true counts. For example, old null and new true triggers the
            // prompt. Old true and new false skips it and returns true.
            var didEnableBiometricsAuthentication =
                oldBiometricsPreferences.ShouldUseBiometricLogin != newBiometricsPreferences.ShouldUseBiometricLogin &&
                newBiometricsPreferences.ShouldUseBiometricLogin.HasValue &&
                newBiometricsPreferences.ShouldUseBiometricLogin.Value;

            if (didEnableBiometricsAuthentication)
            {
                // The customer's email is shown as the prompt message.
                var authenticationResult = await PerformAuthentication(customer.Email);

                if (!authenticationResult.Authenticated)
                {
                    didSucceed = false;
                }
            }

            return didSucceed;
        }
    }
}
