/*
 * Loads the app configuration from the embedded resource configuration.json. The file is read
 * whole and deserialized with a snake-case contract resolver into TalvoTiaConfiguration, which is
 * then returned as the Configuration interface.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Model.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TalvoTia.Dto;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using static Xamarin.Essentials.Permissions;

namespace TalvoTia.Provider
{
    public class ConfigurationProviderLocalFile : Veltalix.Provider.Core.ConfigurationProvider
    {
        public async Task<Configuration> GetAppConfiguration()
        {
            Configuration configuration = null;

            // If no resource has this name, GetManifestResourceStream returns null and the
            // StreamReader constructor throws, so the task faults instead of returning null.
            using (var resource = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("TalvoTia.Provider.Configuration.configuration.json"))
            {
                using (var reader = new StreamReader(resource))
                {
                    var result = reader.ReadToEnd();

                    // Snake case maps a member such as MaxItems to the JSON key max_items. Under
                    // the default settings, a key with no matching member is ignored.
                    var namingStrategy = new SnakeCaseNamingStrategy();

                    var settings = new JsonSerializerSettings
                    {
                        ContractResolver = new DefaultContractResolver
                        {
                            NamingStrategy = namingStrategy
                        }
                    };

                    // Because the JSON is deserialized into TalvoTiaConfiguration, its keys must
                    // match that type's members once converted to snake case.
                    configuration = (Configuration)JsonConvert.DeserializeObject<TalvoTiaConfiguration>(result, settings);
                }
            }
            return configuration;
        }
    }
}
