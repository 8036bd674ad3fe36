/*
 * Reads the app preferences saved as JSON in the device preferences and commits them with
 * SetAppPreferences; a missing or empty value commits null. Any exception, including a JSON parse
 * error, is swallowed and skips the commit.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TalvoTia.Model;
using VuexSharp;
using Xamarin.Essentials;

namespace TalvoTia.Store
{
    public class LoadAppPreferences : VuexSharp.Action<TcContextState, TalvoTiaState>
    {
        /// <summary>
        /// Same key as in StoreAppPreferences, which writes this entry.
        /// </summary>
        private const string APP_PREFERENCES_KEY = "TalvoTiaAppPreferences";

        public LoadAppPreferences()
        {
        }

        public Task Execute(ActionContext<TcContextState, TalvoTiaState> context, object payload)
        {
            try
            {
                TalvoTiaAppPreferences? preferences = null;

                var serializedPreferences = Preferences.Get(APP_PREFERENCES_KEY, null);

                if (!string.IsNullOrEmpty(serializedPreferences))
                {
                    preferences = JsonConvert.DeserializeObject<TalvoTiaAppPreferences>(serializedPreferences);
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
