/*
 * Holds the app's service implementations, most of them built on a shared TalvoTiaStore.
 * IconographyRemote loads category info (name translations and icon URLs) once at bootstrap from a
 * remote "Labels" file. If that throws, it loads an embedded mapping.json instead, and every
 * lookup then goes through GetInfo's fallback chain. The customer locator and authenticated call
 * read profile state from the store and write changes back through Dispatch. Three PinRetriever
 * variants show the pin in a snackbar, request it remotely and report the outcome in a popup, or
 * ask the user to confirm a sign-out and reset; the review handler asks for a review on the second
 * home tap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Model;
using Veltalix.Model.Core;
using Newtonsoft.Json;
using TalvoTia.Model;
using TalvoTia.Provider;
using TalvoTia.Store;
using TalvoTia.Vue;
using Xamarin.Forms;

namespace TalvoTia.Service
{
    /// <summary>
    /// Implements four interfaces over one category list, so translation and images share the same
    /// loaded data.
    /// </summary>
    public class IconographyRemote : TalvoTiaApiProvider, Iconography, EntityTranslator, BootstrapActor
    {
        private Random Random { get; }

        /// <summary>
        /// Null until EnsureInfos has stored a list, and GetInfo reads it directly, so Act must
        /// finish before any translation or image lookup.
        /// </summary>
        private IEnumerable<DtoCategoryInfo> CategoryInfos { get; set; }

        public IconographyRemote(bool isMocked,
                                 Veltalix.Forms.Service.Core.Bootstrapper bootstrapper, TalvoTiaStore store,
                                 AuthenticatedCall authenticatedCall) : base(isMocked, bootstrapper, store, authenticatedCall)
        {
            Random = new Random();
        }

        /// <summary>
        /// Bootstrap hook; it only loads the category list, and repeated calls do nothing once the
        /// list is set.
        /// </summary>
        public async Task Act()
        {
            await EnsureInfos();
        }

        /// <summary>
        /// Returns the translation for the lowercased locale if the matched category has one, else
        /// the entity name in title case.
        /// </summary>
        public string TranslateEntityName(LocalizableEntity entity, string locale)
        {
            var info = GetInfo(entity.Id);
            // Translation keys are matched in lower case, so a locale of "IT" looks up "it".
            var lowerLocale = locale.ToLower();
            // The name is lowercased first because ToTitleCase leaves all-uppercase words as they
            // are; "FRUTTA FRESCA" becomes "Frutta Fresca" only after ToLower.
            var translatedName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(entity.Name.ToLower());
            if (info.translations.ContainsKey(lowerLocale))
            {
                translatedName = info.translations[lowerLocale];
            }
            return translatedName;
        }

        public ImageSource GetCategoryCarouselImage(string categoryId)
        {
            var info = GetInfo(categoryId);
            if (info == null)
            {
                info = GetInfo("*");
            }
            // Random.Next(n) returns 0 to n-1, so with three icons one of indexes 0, 1 or 2 is
            // picked on each call.
            var randomIndex = Random.Next(info.icons.Count);
            // Each icon entry is used as an absolute URI string, and Uri's constructor throws if
            // it isn't one.
            var imageName = info.icons[randomIndex];
            // Cached images stay valid for 30 days (TimeSpan of 30 days, 0 hours, minutes and
            // seconds).
            var imageSource = new UriImageSource
            {
                Uri = new Uri(imageName),
                CachingEnabled = true,
                CacheValidity = new TimeSpan(30, 0, 0, 0)
            };
            return imageSource;
        }

        /// <summary>
        /// Always returns null; callers must handle a missing icon.
        /// </summary>
        public ImageSource GetCategoryIcon(string categoryId)
        {
            return null;
        }

        public ImageSource GetProductCategoryIcon(string categoryId)
        {
            return null;
        }

        /// <summary>
        /// Resolves a category in four steps: exact id, then case-insensitive name, then the entry
        /// with id "*", then the first entry. For example, "frutta" with no id match still matches
        /// an entry named "Frutta" because both sides are uppercased.
        /// </summary>
        private DtoCategoryInfo GetInfo(string categoryId)
        {
            DtoCategoryInfo info;
            var matches = from i in CategoryInfos where i.id == categoryId select i;
            if (matches.Any())
            {
                info = matches.First();
            }
            else
            {
                matches = from i in CategoryInfos where i.name.ToUpper() == categoryId.ToUpper() select i;
                if (matches.Any())
                {
                    info = matches.First();
                }
                else
                {
                    matches = from i in CategoryInfos where i.id == "*" select i;
                    if (matches.Any())
                    {
                        info = matches.First();
                    }
                    else
                    {
                        // Reached only when nothing matched and no "*" entry exists; First throws
                        // if the list is empty.
                        info = CategoryInfos.First();
                    }
                }
            }
            return info;
        }

        private async Task EnsureInfos()
        {
            // Loads only once; after a success or a fallback, the list is non-null and later calls
            // skip the download.
            if (CategoryInfos == null)
            {
                // The token lambda runs when the call is made, so it reads the current credentials
                // then; with no credentials it yields a null token through ?.
                var authenticatedCallContext = new AuthenticatedCallContext(this.GetApiRoot(), ClientId, ClientSecret,
                                                                            () =>
                {
                    var state = Store.State.ProfileState;
                    return state.CurrentCustomerCredentials?.AccessToken;
                });
                try
                {
                    var json = await RemoteFileExtension.GetRemoteFileContent("Labels", AuthenticatedCall, authenticatedCallContext);
                    CategoryInfos = JsonConvert.DeserializeObject<DtoCategoryInfo[]>(json);

                }
                catch (Exception)
                {
                    // Any exception, whether from the network, authentication or JSON parsing,
                    // switches to the bundled mapping.
                    EnsureFallbackCategoryInfos();
                }
            }
        }

        private void EnsureFallbackCategoryInfos()
        {
            // The embedded resource is opened by its manifest name, and both using declarations
            // dispose the stream and reader when the method ends.
            using var stream =
                Assembly.GetExecutingAssembly().
                         GetManifestResourceStream("TalvoTia.Iconography.mapping.json");
            using var reader = new StreamReader(stream);
            var json = reader.ReadToEnd();
            CategoryInfos = JsonConvert.DeserializeObject<DtoCategoryInfo[]>(json);
        }
    }

    public class TalvoTiaCustomerLocator : BaseCustomerLocator
    {
        private TalvoTiaStore Store { get; }

        public TalvoTiaCustomerLocator(Veltalix.Provider.Core.ConfigurationProvider configurationProvider, TalvoTiaStore store) : base(configurationProvider)
        {
            this.Store = store;
        }

        /// <summary>
        /// The base locator reads stored location choices from the customer preferences in profile
        /// state.
        /// </summary>
        protected override LocationPreferences GetCurrentLocationPreferences()
        {
            return Store.State.ProfileState.CustomerPreferences;
        }

        protected override async Task StoreLocationPreferences(bool didDenyLocation, bool didShowLocationPermissionPopup)
        {
            var currentPreferences = Store.State.ProfileState.CustomerPreferences;
            // CustomerPreferences is a nullable value. When no preferences exist yet, nothing is
            // stored and the location flags are dropped.
            if (currentPreferences != null)
            {
                var updatedPreferences = currentPreferences.Value.WithLocationPreferences(didDenyLocation, didShowLocationPermissionPopup);
                // Updated preferences reach the store only through the "StoreCustomerPreferences"
                // action, not by direct assignment.
                await Store.Dispatch("StoreCustomerPreferences", updatedPreferences);
            }
        }
    }

    public class TalvoTiaAuthenticatedCall : AuthenticatedCall
    {
        private TalvoTiaStore Store { get; }

        /// <summary>
        /// The base class gets a getter that reads credentials from profile state and a setter that
        /// saves them through "StoreCustomerCredentials", so token updates go to the store.
        /// </summary>
        public TalvoTiaAuthenticatedCall(Veltalix.Forms.Provider.VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider, TalvoTiaStore store) : base(veltalixConnectAuthorizationProvider, () => store.State.ProfileState.CurrentCustomerCredentials, (credentials) => store.Dispatch("StoreCustomerCredentials", credentials))
        {
            this.Store = store;
        }
    }

    /// <summary>
    /// Shows the given pin to the user in a snackbar instead of sending it anywhere.
    /// </summary>
    public class PinRetrieverLoopback : PinRetriever
    {
        private VueSharp.Router Router { get; }

        public PinRetrieverLoopback(VueSharp.Router router) => this.Router = router;

        /// <summary>
        /// Returns true whatever the snackbar returns.
        /// </summary>
        public async Task<bool> RetrievePin(string pin)
        {
            var configuration = new Veltalix.Forms.SnackbarConfiguration("Il tuo pin è " + pin);
            await Router.PresentComponent<TalvoTia.Vue.TalvoTiaSnackbarComponent, Veltalix.Forms.SnackbarConfiguration, bool>(configuration);
            return true;
        }
    }

    public class PinRetrieverRemote : PinRetriever
    {
        private TalvoTia.Provider.Core.IdentityProvider IdentityProvider { get; }

        private VueSharp.Router Router { get; }

        private TalvoTiaStore Store { get; }

        private Veltalix.Provider.Core.CatalogProvider CatalogProvider { get; }

        private bool DidRetrieve { get; set; }

        public PinRetrieverRemote(TalvoTia.Provider.Core.IdentityProvider identityProvider, VueSharp.Router router, TalvoTiaStore store, Veltalix.Provider.Core.CatalogProvider catalogProvider)
        {
            this.IdentityProvider = identityProvider;
            this.Router = router;
            this.Store = store;
            this.CatalogProvider = catalogProvider;
        }

        public async Task<bool> RetrievePin(string pin)
        {
            // The as-cast yields null when the current utilizer is not a TalvoTiaCustomer; then no
            // request is made, no popup appears and false is returned.
            var customer = (Store.State.ProfileState.CurrentUtilizer) as TalvoTiaCustomer?;
            // Reset on every call so an earlier success is not reported for this one.
            DidRetrieve = false;
            if (customer != null)
            {
                var result = await IdentityProvider.RequestPin(customer.Value.Id, customer.Value.FirstName);
                var catalog = await CatalogProvider.GetLocalCatalog();
                string text;
                string image;
                // Only Success sets DidRetrieve and shows the success image; ConnectivityError
                // gets its own message, and every other status gets the generic error text.
                switch (result.CallStatus)
                {
                    case Veltalix.Forms.Model.CallStatus.Success:
                        DidRetrieve = true;
                        text = catalog.GetString("Il PIN è stato inviato alla tua email");
                        image = Veltalix.Forms.PopupConfiguration.SuccessImageName;
                        break;
                    case Veltalix.Forms.Model.CallStatus.ConnectivityError:
                        text = catalog.GetString("Connessione internet assente");
                        image = Veltalix.Forms.PopupConfiguration.FailureImageName;
                        break;
                    default:
                        text = catalog.GetString("Si è verificato un errore, riprova più tardi");
                        image = Veltalix.Forms.PopupConfiguration.FailureImageName;
                        break;
                }
                var configuration = new Veltalix.Forms.PopupConfiguration
                {
                    TopImageName = image,
                    Title = catalog.GetString("Recupero PIN"),
                    Text = text,
                    IsUnclosableTappingOutside = false,
                    ButtonsOrientation = Veltalix.Forms.PopupButtonsOrientation.Horizontal,
                    ButtonsConfigurations = new List<Veltalix.Forms.PopupButtonConfiguration>
                    {
                        new Veltalix.Forms.PopupButtonConfiguration
                        {
                            // The single OK button has no command, so it only closes the popup.
                            Title = catalog.GetString("Ok").ToUpper(),
                            Type = Veltalix.Forms.PopupButtonType.Button,
                            Style = "PrimaryCtaRounded"
                        }
                    }
                };
                // Awaiting the popup makes the method return only after the user closes it; the
                // popup's result is not used.
                await Router.PresentComponent<TalvoTiaPopupComponent, Veltalix.Forms.PopupConfiguration, Veltalix.Forms.PopupShowAgainCriteria>(configuration);
            }
            return DidRetrieve;
        }
    }

    /// <summary>
    /// Does not fetch a pin; it asks the user to confirm a sign-out and pin reset, and returns true
    /// only if they chose reset.
    /// </summary>
    public class PinRetrieverSignoutAndReset : PinRetriever
    {
        private VueSharp.Router Router { get; }

        private Veltalix.Provider.Core.CatalogProvider CatalogProvider { get; }

        private TalvoTiaStore Store { get; }

        private SigninFlow SigninFlow { get; }

        private bool DidRetrieve { get; set; }

        public PinRetrieverSignoutAndReset(VueSharp.Router router, Veltalix.Provider.Core.CatalogProvider catalogProvider, TalvoTiaStore store, SigninFlow signinFlow)
        {
            this.Router = router;
            this.CatalogProvider = catalogProvider;
            this.Store = store;
            this.SigninFlow = signinFlow;
        }

        public async Task<bool> RetrievePin(string pin)
        {
            var catalog = await CatalogProvider.GetLocalCatalog();
            var configuration = new Veltalix.Forms.PopupConfiguration
            {
                Title = catalog.GetString("Reimpostazione Pin"),
                Text = catalog.GetString("Ti verrà chiesto di effettuare di nuovo l'accesso e reimpostare il Pin."),
                IsUnclosableTappingOutside = false,
                ButtonsConfigurations = new List<Veltalix.Forms.PopupButtonConfiguration>
                {
                    new Veltalix.Forms.PopupButtonConfiguration
                    {
                        // The button commands run while the popup is awaited and set the flag that
                        // RetrievePin returns afterwards.
                        Title = catalog.GetString("Reimposta Pin").ToUpper(),
                        Command = new Xamarin.Forms.Command(() => HandleResetPin()),
                        Type = Veltalix.Forms.PopupButtonType.Button,
                        Style = "PrimaryCtaRounded"
                    },
                    new Veltalix.Forms.PopupButtonConfiguration
                    {
                        Title = catalog.GetString("Annulla"),
                        Command = new Xamarin.Forms.Command(() => HandleCancelResetPin()),
                        Type = Veltalix.Forms.PopupButtonType.Button,
                        Style = "TalvoTiaLinkButtonStyle"
                    }
                }
            };
            // Cleared before presenting so a reset chosen on an earlier call does not carry over.
            DidRetrieve = false;
            await Router.PresentComponent<TalvoTiaPopupComponent, Veltalix.Forms.PopupConfiguration, Veltalix.Forms.PopupShowAgainCriteria>(configuration);
            // DidRetrieve is set by the button commands while the popup is open. It stays false
            // if the popup is closed by tapping outside, because no command runs.
            return DidRetrieve;
        }

        private void HandleCancelResetPin()
        {
            DidRetrieve = false;
        }

        private void HandleResetPin()
        {
            DidRetrieve = true;
        }
    }

    public class TalvoTiaReviewHandler : ReviewHandler
    {
        private Reviewer Reviewer { get; }

        /// <summary>
        /// Counted per instance and only in memory, so it starts at zero for each new handler.
        /// </summary>
        private int NumberOfHomeTaps { get; set; }

        public TalvoTiaReviewHandler(Reviewer reviewer)
        {
            this.Reviewer = reviewer;
        }

        public void HandleUxFunnel(UxFunnel uxFunnel)
        {
            // Only the home-tapped funnel counts; every other funnel name is ignored.
            if (uxFunnel.Name == TalvoTia.Globals.TalvoTiaConstants.FunnelNameHomeTapped)
            {
                NumberOfHomeTaps++;
                // An equality test rather than >= means the review is requested exactly once, on
                // the second home tap; later taps push the count past 2 and never match again.
                if (NumberOfHomeTaps == 2)
                {
                    Reviewer.RequestReview();
                }
            }
        }
    }
}
