/*
 * Shows a support screen whose presenter is wired to three handlers: one opens a web form in the
 * browser, one starts an e-mail draft through a mailto URI, and one opens the phone dialer.
 * Configure loads the app configuration and passes the phone number, the e-mail address and the
 * three handlers to AssistancePresenter, then runs the base configuration. Each handler reads the
 * configuration again when it is invoked rather than keeping the copy loaded in Configure. Phone
 * failures become an error snackbar with a message from the local catalog. Going back pops the
 * component and completes its result with true.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using TalvoTia.Ux;
using Xamarin.Essentials;

namespace TalvoTia.Vue
{
    /// <summary>
    /// Settings screen for contacting support by web form, e-mail or phone; all three targets are
    /// read from the app configuration, which is cast to TalvoTiaConfiguration.
    /// </summary>
    public class AssistanceComponent : PushableComponent<bool, bool>, Taggable
    {
        VueSharp.Router Router { get; }
        ConfigurationProvider ConfigurationProvider { get; }
        CatalogProvider CatalogProvider { get; }
        /// <summary>
        /// Yields null if the base presenter is of another type; CreatePresenter below returns an
        /// AssistancePresenter, which is the type this cast expects.
        /// </summary>
        AssistancePresenter AssistancePresenter => base.Presenter as AssistancePresenter;

        public AssistanceComponent(VueSharp.Router router,
                                   ConfigurationProvider configurationProvider,
                                   CatalogProvider catalogProvider)
        {
            Router = router;
            ConfigurationProvider = configurationProvider;
            CatalogProvider = catalogProvider;
        }

        protected async override Task Configure(bool state)
        {
            // The cast throws InvalidCastException if the provider returns a different
            // configuration type; every handler below makes the same cast.
            var appConfiguration = (TalvoTiaConfiguration)await ConfigurationProvider.GetAppConfiguration();
            
            AssistancePresenter.Configure(appConfiguration.AssistancePhoneNumber,
                                appConfiguration.AssistanceEmail,
                                HandleSendRequest,
                                HandleEmail,
                                HandlePhone);
            
            await base.Configure(state);
        }

        public async override void OnBackTapped()
        {
            await Router.PopComponent<AssistanceComponent>(true);
            // The result is set only after the pop has finished, and the null-conditional skips it
            // when there is no completion source.
            CompletionSource?.TrySetResult(true);
        }

        public override void PushedAgain()
        { }

        protected override VueSharp.Presenter CreatePresenter()
            =>new AssistancePresenter();

        protected override Task Initialize(bool state)
            => Task.CompletedTask;

        protected override Task PresentInternal()
            => Task.CompletedTask;

        /// <summary>
        /// Only the form-name tagging variable gets a value, a fixed screen name; every other
        /// definition returns null.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData tagData = null;
            
            if(taggingVariableDefinition is TaggingFormName)
                tagData = new TaggingVariable<String>(taggingVariableDefinition, "assistenza");
                        
            return tagData;
        }

        async void HandleSendRequest()
        {
            var appConfig = await ConfigurationProvider.GetAppConfiguration();
            var appConfiguration = (TalvoTiaConfiguration)appConfig;
            
            Browser.OpenAsync(appConfiguration.AssistanceFormUrl);
        }

        async void HandlePhone()
        {
            try
            {
                var appConfig = await ConfigurationProvider.GetAppConfiguration();
                var appConfiguration = (TalvoTiaConfiguration)appConfig;
                
                // Failures are mapped to messages by exception type. The catalog key for
                // ArgumentNullException refers to an invalid number format, and
                // FeatureNotSupportedException means the device has no dialer. The general
                // Exception clause catches everything else.
                PhoneDialer.Open(appConfiguration.AssistancePhoneNumber);
            }
            catch (ArgumentNullException)
            {
                var message = (await CatalogProvider.GetLocalCatalog()).GetString("Formato numero non valido");
                var vueConfig = new SnackbarConfiguration(message);

                Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(vueConfig);
            }
            catch (FeatureNotSupportedException)
            {
                var message = (await CatalogProvider.GetLocalCatalog()).GetString("Funzionalità non supportata");
                var vueConfig = new SnackbarConfiguration(message);

                Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(vueConfig);
            }
            catch (Exception)
            {
                var message = (await CatalogProvider.GetLocalCatalog()).GetString("Si è verificato un problema");
                var vueConfig = new SnackbarConfiguration(message);

                Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(vueConfig);
            }
        }

        async void HandleEmail()
        {
            try
            {
                var appConfig = await ConfigurationProvider.GetAppConfiguration();
                var appConfiguration = (TalvoTiaConfiguration)appConfig;
                
                var to = appConfiguration.AssistanceEmail;

                // The mailto URI is built from the configured address. Any failure, including a
                // UriFormatException from the Uri constructor, is caught and shows nothing, unlike
                // HandlePhone.
                await Launcher.OpenAsync(new Uri($"mailto:{to}"));
            }
            catch (Exception)
            {
            }
        }
    }
}
