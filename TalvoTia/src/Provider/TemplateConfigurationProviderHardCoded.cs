/*
 * Loads the home page template from the embedded homepage.json once, caches it, and serves both
 * the template and the gift cards taken from it. EnsureHomeContentTemplate must run before
 * HomeContentTemplate is read. It deserializes the DTO, with type names resolved in TalvoTia.Dto,
 * then localizes it with the current and fallback languages and filters it by the current
 * account's product. GetGiftCards takes the first gift card carousel in the cached template that
 * is offered for that product.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Provider.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TalvoTia.Dto;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Xform;

namespace TalvoTia.Provider
{
    public class TemplateConfigurationProviderHardCoded : TemplateConfigurationProvider, GiftCardProvider

    {
        private LocaleProvider LocaleProvider { get; }

        /// <summary>
        /// This stays null until the first successful load. Once set it is never rebuilt, so a
        /// later change of language or account does not alter it.
        /// </summary>
        private HomeContentTemplate? HomeContentTemplate { get; set; }
        private TalvoTiaStore Store { get; set; }

        public TemplateConfigurationProviderHardCoded(LocaleProvider localeProvider, TalvoTiaStore store)
        {
            LocaleProvider = localeProvider;
            Store = store;
        }

        public async Task<HomeContentTemplate?> GetHomeConfiguration()
        {
            await EnsureHomeContentTemplate();

            return HomeContentTemplate;
        }

        public async Task<CallResult<System.Collections.Generic.IEnumerable<GiftCard>>> GetGiftCards()
        {
            System.Collections.Generic.IEnumerable<GiftCard> giftCards = null;

            var account = Store.State.TcContextState.CurrentAccount;

            // With no current account the result is still Success, with null gift cards. The same
            // happens when no carousel lists the account's product.
            if (account != null)
            {
                await EnsureHomeContentTemplate();

                var service = account.Value.ProductId;

                var giftCardCarousel = HomeContentTemplate.Value.HomePageElements
                    .Where(e => e is GiftCardCarousel)
                    .Cast<GiftCardCarousel>()
                    .Where(e => e.AvailableServices.Contains(service))
                    .FirstOrDefault();

                if(giftCardCarousel != null)
                {
                    giftCards = giftCardCarousel.GiftCards;
                }
            }

            return new CallResult<System.Collections.Generic.IEnumerable<GiftCard>>(CallStatus.Success, giftCards);
        }


        private async Task EnsureHomeContentTemplate()
        {
            if (HomeContentTemplate == null)
            {

                // Auto reads a $type only where the declared type differs from the actual one. The
                // binder turns a short name Foo into TalvoTia.Dto.Foo.
                var deserializerSettings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    SerializationBinder = new HomeContentSerializationBinder("TalvoTia.Dto"),
                    ContractResolver = new DefaultContractResolver
                    {
                        NamingStrategy = new SnakeCaseNamingStrategy()
                    }
                };

                try
                {
                    var languageCode = await LocaleProvider.GetTwoLetterIsoLanguageName();
                    var fallbackLanguageCode = await LocaleProvider.GetTwoLetterIsoFallbackLanguageName();

                    using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("TalvoTia.Configuration.homepage.json"))
                    {
                        using (var reader = new StreamReader(resource))
                        {
                            var result = reader.ReadToEnd();

                            var dtoHomeContentTemplate = JsonConvert.DeserializeObject<DtoHomeContentTemplate>(result, deserializerSettings);

                            // CurrentAccount.Value throws when no account is set. That exception,
                            // like any other failure in this block, is caught below and leaves the
                            // template null, so the next call tries the load again.
                            var userProductId = Store.State.TcContextState.CurrentAccount.Value.ProductId;

                            HomeContentTemplate = dtoHomeContentTemplate.ToHomeContentTemplate(userProductId, languageCode, fallbackLanguageCode);
                        }
                    }


                }
                catch (Exception)
                {
                }
            }
        }
    }
}
