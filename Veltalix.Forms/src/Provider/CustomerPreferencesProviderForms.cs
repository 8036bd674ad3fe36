/*
 * Stores preferences for each customer in Xamarin.Essentials Preferences, under a key built from
 * the customer id, writing JSON with Json.NET and reading it back as the app's subtype T. Setting
 * null writes null to the key, and a key with no value reads back as null.
 */
using Newtonsoft.Json;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using Xamarin.Essentials;

namespace Veltalix.Forms.Provider
{
    /// <summary>
    /// Keeps each customer's preferences (as the app's type T) in the device preferences, as JSON.
    /// </summary>
    public class CustomerPreferencesProviderForms<T> : CustomerPreferencesProvider where T : BiometricsPreferences
    {
        private static string PreferencesKey(string customerId) => $"CustomerPreferences|{customerId}";

        public BiometricsPreferences GetBiometricsPreferences(string customerId)
        {
            var json = Preferences.Get(PreferencesKey(customerId), null);

            // Deserializing as T rather than as the base type keeps the subtype's extra fields;
            // the cast then returns it as BiometricsPreferences.
            return json == null ? null : (BiometricsPreferences)JsonConvert.DeserializeObject<T>(json);
        }

        public void SetCustomerPreferences(string customerId, CustomerPreferences customerPreferences)
        {
            if (customerPreferences == null)
            {
                Preferences.Set(PreferencesKey(customerId), null);
            }
            else
            {
                Preferences.Set(PreferencesKey(customerId), JsonConvert.SerializeObject(customerPreferences));
            }
        }
    }
}
