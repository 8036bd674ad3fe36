using System.Globalization;
using System.Threading.Tasks;
using Veltalix.Provider.Core;

namespace TalvoTia.Provider
{
    /// <summary>
    /// The language of the device's current UI culture; Italian, the language of the app's own
    /// texts, is the fallback.
    /// </summary>
    public class LocaleProviderCurrent : LocaleProvider
    {
        private const string FallbackLanguage = "it";

        public Task<string> GetTwoLetterIsoLanguageName()
        {
            return Task.FromResult(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        }

        public Task<string> GetTwoLetterIsoFallbackLanguageName()
        {
            return Task.FromResult(FallbackLanguage);
        }

        public Task<string> GetLocaleName()
        {
            return Task.FromResult(CultureInfo.CurrentUICulture.Name);
        }
    }
}
