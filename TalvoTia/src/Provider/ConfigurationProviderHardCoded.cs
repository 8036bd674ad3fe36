/*
 * Builds the app configuration from literal values in code, with no file, store or network access,
 * and returns it as an already-completed task.
 */
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using TalvoTia.Model;
using TalvoTia.Provider.Core;

namespace TalvoTia.Provider
{
    public class ConfigurationProviderHardCoded : Veltalix.Provider.Core.ConfigurationProvider
    {
        /// <summary>
        /// A new TalvoTiaConfiguration is built on every call. Its password pattern accepts 8 to 20
        /// characters that include at least one lowercase letter, one uppercase letter, one digit
        /// and one of _ . ! @ $ * = - ?. Its language list holds it, en and de.
        /// </summary>
        public Task<Veltalix.Model.Core.Configuration> GetAppConfiguration()
        {
            // The arguments are positional, so their order has to follow the TalvoTiaConfiguration
            // constructor.
            var configuration = (Veltalix.Model.Core.Configuration)new TalvoTiaConfiguration
            (
                "it",
                36.619987291,
                6.7499552751,
                47.1153931748,
                18.4802470232,
                41.902782,
                12.496366,
                14,
                5,
                100,
                5,
                400,
                "https://testarea.example/app2021/personalDataAndPrivacy.html",
                "https://testarea.example/app2021/giftcards.html",
                "^(?=.*[a-z])(?=.*[A-Z])(?=.*\\d)(?=.*[_.!@$*=\\-?]).{8,20}$",
                "https://testarea.example/app2021/terms_conditions.html",
                "https://testarea.example/app2021/info_privacy.html",
                60,
                "https://testarea.example/app2021/onboarding.html",
                new[] { "it", "en", "de" },
                5000,
                "123456",
                "mail",
                "url"
            );

            return Task.FromResult(configuration);
        }
    }
}
