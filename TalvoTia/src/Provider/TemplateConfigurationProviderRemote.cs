/*
 * Loads configuration files through authenticated remote calls. The app configuration is fetched,
 * parsed and committed to the store during bootstrap. The home configuration is fetched lazily,
 * parsed into DTOs and kept for the instance's lifetime, and when the remote home file cannot be
 * fetched or parsed an embedded JSON resource is parsed instead with identical settings.
 * GetHomeConfiguration localizes the cached DTO for the current account's product id and the
 * locale's language codes and caches the result; GetGiftCards reads that cached result and builds
 * it first when absent.
 */
using Veltalix.Extension;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Model;
using Veltalix.Provider.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TalvoTia.Dto;
using TalvoTia.Model;
using TalvoTia.Model.Core;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Xform;

namespace TalvoTia.Provider
{
    /// <summary>
    /// Supplies both the home layout template and the gift card list, and the gift cards are read
    /// out of the same home template. As a bootstrap step it puts the app configuration in the store.
    /// </summary>
    public class TemplateConfigurationProviderRemote : TalvoTiaApiProvider, TemplateConfigurationProvider, GiftCardProvider, BootstrapActor
    {
        #region Locale

        private LocaleProvider LocaleProvider { get; }

        #endregion

        public TemplateConfigurationProviderRemote(
            bool isMocked,
            Bootstrapper bootstrapper,
            Store.TalvoTiaStore store,
            LocaleProvider localeProvider,
            AuthenticatedCall authenticatedCall)
            : base(isMocked, bootstrapper, store, authenticatedCall)
        {
            LocaleProvider = localeProvider;
        }

        /// <summary>
        /// Failures in fetching or parsing are not caught here and reach the caller. The token
        /// lambda reads the store each time it is invoked and yields null when no credentials are
        /// set.
        /// </summary>
        public async Task Act()
        {
            var ctx = new AuthenticatedCallContext(GetApiRoot(), ClientId, ClientSecret,
                () => Store.State.ProfileState.CurrentCustomerCredentials?.AccessToken);
            var content = await RemoteFileExtension.GetRemoteFileContent("AppConfig", AuthenticatedCall, ctx);
            var settings = new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() } };
            // Snake_case naming maps a JSON key such as first_value onto a property named
            // FirstValue.
            Store.Commit("SetTalvoTiaConfiguration", JsonConvert.DeserializeObject<TalvoTiaConfiguration>(content, settings));
        }

        #region GiftCardProvider

        /// <summary>
        /// Always reports CallStatus.Success. The payload is null when there is no current account,
        /// no template can be built, or no gift card carousel lists the account's product id. Only
        /// the first matching carousel in template order is used: with carousels listing ["A"] and
        /// ["A","B"] and product "B", the second one's cards are returned.
        /// </summary>
        public async Task<CallResult<IEnumerable<GiftCard>>> GetGiftCards()
        {
            IEnumerable<GiftCard> giftCards = null;

            var maybeAccount = this.Store.State.TcContextState.CurrentAccount;
            if (maybeAccount.HasValue)
            {
                // The template is built only when none is cached; otherwise the earlier result is
                // read as is.
                if (LatestHomeContentTemplate == null)
                {
                    await GetHomeConfiguration();
                }

                // Can still be null when neither the remote nor the embedded home file could be
                // loaded.
                if (LatestHomeContentTemplate.HasValue)
                {
                    var service = maybeAccount.Value.ProductId;
                    var maybeGiftCardCarousel = LatestHomeContentTemplate.Value.HomePageElements
                        .Where(e => e is GiftCardCarousel)
                        .Cast<GiftCardCarousel>()
                        .Where(e => e.AvailableServices.Contains(service))
                        .FirstOrDefault();

                    if (maybeGiftCardCarousel != null)
                    {
                        giftCards = maybeGiftCardCarousel.GiftCards;
                    }
                }
            }

            return new CallResult<IEnumerable<GiftCard>>(CallStatus.Success, giftCards);
        }

        #endregion

        #region HomeConfigurationProvider

        /// <summary>
        /// The DTO load runs before the account check, so the file is fetched even when there is no
        /// current account. In that case null is returned and the cache is left unchanged.
        /// </summary>
        public async Task<HomeContentTemplate?> GetHomeConfiguration()
        {
            await EnsureHomeConfiguration();

            if (!Store.State.TcContextState.CurrentAccount.HasValue)
            {
                return null;
            }

            var twoLetterIsoLanguageName = await LocaleProvider.GetTwoLetterIsoLanguageName();
            var twoLetterIsoFallbackLanguageName = await LocaleProvider.GetTwoLetterIsoFallbackLanguageName();

            var service = Store.State.TcContextState.CurrentAccount.Value.ProductId;

            // Rebuilt on every call from the cached DTO, so a change of account or language shows
            // up here. The result replaces the cache that GetGiftCards reads.
            LatestHomeContentTemplate = DeserializeHomeContentTemplate(
                service: service,
                twoLetterIsoLanguageName: twoLetterIsoLanguageName,
                twoLetterIsoFallbackLanguageName: twoLetterIsoFallbackLanguageName);

            return LatestHomeContentTemplate;
        }

        private async Task EnsureHomeConfiguration()
        {
            // The fetch runs only while nothing is cached. If both remote and embedded loading
            // fail, the field stays null and the next call tries the remote file again.
            if (HomeConfiguration == null)
            {
                var apiRoot = GetApiRoot();
                var ctx = new AuthenticatedCallContext(
                   apiRoot: apiRoot,
                   clientId: ClientId,
                   clientSecret: ClientSecret,
                   getAccessToken: () => Store.State.ProfileState.CurrentCustomerCredentials?.AccessToken);

                try
                {
                    var content = await RemoteFileExtension.GetRemoteFileContent(
                        "HomeConfig",
                        AuthenticatedCall,
                        ctx);

                    // TypeNameHandling.Auto lets the JSON choose the concrete element types. The
                    // binder is constrained to the "TalvoTia.Dto" namespace, and the JSON uses
                    // snake_case names.
                    var serializerSettings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                        SerializationBinder = new HomeContentSerializationBinder("TalvoTia.Dto"),
                        ContractResolver = new DefaultContractResolver
                        {
                            NamingStrategy = new SnakeCaseNamingStrategy()
                        }
                    };

                    HomeConfiguration = JsonConvert
                        .DeserializeObject<DtoHomeContentTemplate>(content, serializerSettings);
                }
                catch (Exception)
                {
                }

                if (HomeConfiguration == null)
                {
                    HomeConfiguration = GetFallbackHomeConfiguration();
                }
            }
        }

        private HomeContentTemplate? DeserializeHomeContentTemplate(
            string service,
            string twoLetterIsoLanguageName,
            string twoLetterIsoFallbackLanguageName)
        {
            // A null DTO gives a null template; otherwise conversion is delegated to
            // ToHomeContentTemplate with the product id and both language codes.
            return HomeConfiguration == null
                ? default(HomeContentTemplate?)
                : HomeConfiguration
                    .ToHomeContentTemplate(service, twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
        }

        /// <summary>
        /// Returns null on any failure, including a missing resource: GetManifestResourceStream
        /// then returns null, the StreamReader constructor throws, and the catch swallows it.
        /// </summary>
        private DtoHomeContentTemplate GetFallbackHomeConfiguration()
        {
            DtoHomeContentTemplate fallbackHomeConfiguration = null;

            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TalvoTia.Configuration.homepage.json"))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        var fallback = reader.ReadToEnd();
                        var serializerSettings = new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            SerializationBinder = new HomeContentSerializationBinder("TalvoTia.Dto"),
                            ContractResolver = new DefaultContractResolver
                            {
                                NamingStrategy = new SnakeCaseNamingStrategy()
                            }
                        };

                        fallbackHomeConfiguration = JsonConvert
                            .DeserializeObject<DtoHomeContentTemplate>(fallback, serializerSettings);
                    }
                }
            }
            catch (Exception)
            {
            }

            return fallbackHomeConfiguration;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Raw parsed home configuration shared by every later localization; once non-null it is
        /// never replaced.
        /// </summary>
        private DtoHomeContentTemplate HomeConfiguration { get; set; }

        /// <summary>
        /// Last localized template produced by GetHomeConfiguration; null until one is built, and
        /// read by GetGiftCards.
        /// </summary>
        private HomeContentTemplate? LatestHomeContentTemplate { get; set; }

        #endregion
    }
}
