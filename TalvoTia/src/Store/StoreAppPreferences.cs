/*
 * Persists app preferences to the device and mirrors them into the state. A null payload removes
 * the saved entry and commits null. A TalvoTiaAppPreferences payload is saved as JSON under the
 * key that LoadAppPreferences reads, and then committed. Any other payload type leaves storage
 * alone but still commits null. Exceptions are swallowed, so a failed write also skips the commit.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TalvoTia.Model;
using VuexSharp;
using Xamarin.Essentials;

namespace TalvoTia.Store
{
    public class StoreAppPreferences : VuexSharp.Action<TcContextState, TalvoTiaState>
    {
        private const string APP_PREFERENCES_KEY = "TalvoTiaAppPreferences";

        public StoreAppPreferences()
        {
        }

        public Task Execute(ActionContext<TcContextState, TalvoTiaState> context, object payload)
        {
            try
            {
                TalvoTiaAppPreferences? preferences = null;

                if (payload is null)
                {
                    Preferences.Remove(APP_PREFERENCES_KEY);
                }
                else if (payload is TalvoTiaAppPreferences talvoTiaPreferencesParameter)
                {
                    preferences = talvoTiaPreferencesParameter;

                    var serializedPreferences = JsonConvert.SerializeObject(preferences);

                    Preferences.Set(APP_PREFERENCES_KEY, serializedPreferences);
                }

                context.Commit("SetAppPreferences", preferences);
            }
            catch (Exception)
            {
            }

            return Task.CompletedTask;
        }
    }
}
