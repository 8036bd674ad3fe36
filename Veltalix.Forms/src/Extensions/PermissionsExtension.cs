/*
 * Decides from stored customer preferences whether biometric sign-in is on and whether to ask for
 * biometrics, location, push or tracking permission. The provider overloads look up biometric
 * preferences by customer.Id and hand them to the overloads that take preferences. A permission
 * prompt is offered only while no answer has been recorded.
 */
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using Veltalix.Forms.ViewModel;

namespace Veltalix.Forms.Extensions
{
    using Model;

    public static class PermissionsExtension
    {
        /// <summary>
        /// Reads customer.Id before delegating, so the customer must be non-null here.
        /// </summary>
        public static bool ShouldUseBiometricsSignin(this Customer customer, CustomerPreferencesProvider preferencesProvider)
        {
            var customerId = customer.Id;

            var biometricsPreferences = preferencesProvider.GetBiometricsPreferences(customerId);

            return customer.ShouldUseBiometricsSignin(biometricsPreferences);
        }

        /// <summary>
        /// Returns true only when the customer and preferences exist and ShouldUseBiometricLogin is
        /// explicitly true. An unset value gives false.
        /// </summary>
        public static bool ShouldUseBiometricsSignin(this Customer customer, BiometricsPreferences biometricsPreferences)
        {
            if (customer is null)
            {
                return false;
            }

            if (biometricsPreferences is null)
            {
                return false;
            }

            if (biometricsPreferences.ShouldUseBiometricLogin.HasValue)
            {
                return biometricsPreferences.ShouldUseBiometricLogin.Value;
            }

            return false;
        }

        public static bool ShouldAskForBiometrics(this Customer customer,
            CustomerPreferencesProvider preferencesProvider)
        {
            var customerId = customer.Id;

            var biometricsPreferences = preferencesProvider.GetBiometricsPreferences(customerId);

            return customer.ShouldAskForBiometrics(biometricsPreferences);
        }

        /// <summary>
        /// Asks only when the customer has neither opted in nor denied. Example:
        /// ShouldUseBiometricLogin unset and DeniesUseOfBiometricLogin false gives true. Null
        /// preferences give false.
        /// </summary>
        public static bool ShouldAskForBiometrics(this Customer customer,
            BiometricsPreferences biometricsPreferences)
        {
            if (biometricsPreferences is null)
            {
                return false;
            }

            var shouldUseBiometricLogin = biometricsPreferences.ShouldUseBiometricLogin.HasValue
                                          && biometricsPreferences.ShouldUseBiometricLogin.Value;

            var deniedUseOfBiometricLogin = biometricsPreferences.DeniesUseOfBiometricLogin.HasValue
                                            && biometricsPreferences.DeniesUseOfBiometricLogin.Value;

            return !shouldUseBiometricLogin && !deniedUseOfBiometricLogin;
        }

        /// <summary>
        /// Any recorded DidDenyLocation answer, whether true or false, stops the prompt. Only an
        /// unset value returns true.
        /// </summary>
        public static bool ShouldAskForLocationPermissions(this Customer customer, LocationPreferences locationPreferences)
        {
            return locationPreferences.DidDenyLocation.HasValue ? false : true;
        }

        public static bool ShouldAskForPushPermissions(this Customer customer, PushPreferences pushPreferences)
        {
            return pushPreferences.DidDenyPush.HasValue ? false : true;
        }

        /// <summary>
        /// True when either location or push is still unanswered.
        /// </summary>
        public static bool ShouldAskForLocationAndPushPermissions(this Customer customer,
            LocationPreferences locationPreferences,
            PushPreferences pushPreferences)
        {
            return customer.ShouldAskForLocationPermissions(locationPreferences) ||
                customer.ShouldAskForPushPermissions(pushPreferences);
        }

        /// <summary>
        /// Passes the same customerPreferences object to both the location check and the push
        /// check.
        /// </summary>
        public static bool ShouldAskForLocationAndPushPermissions(this Customer customer,
            CustomerPreferences customerPreferences)
        {
            return customer.ShouldAskForLocationPermissions(customerPreferences) ||
                customer.ShouldAskForPushPermissions(customerPreferences);
        }

        /// <summary>
        /// As with location and push, a recorded answer of either kind means no prompt.
        /// </summary>
        public static bool ShouldAskForTrackingPermissions(this Customer customer,
            TrackingPreferences trackingPreferences)
        {
            return trackingPreferences.DidDenyTracking.HasValue ? false : true;
        }

    }
}
