/*
 * Login screen built on the base connect component. After presenting, it may show a tamper warning
 * popup and record the user's choice in app preferences. PresentInternal reads the tamper flag,
 * then a background task waits one second and checks the store's rule for showing the popup. If
 * the popup should show, the task loads the local catalog for its text, opens it on the main
 * thread and dispatches the updated preferences.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Provider.Core;
using TalvoTia.Extension;
using TalvoTia.Model;
using TalvoTia.Store;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalvoTia.Vue
{
    public class TalvoTiaConnectComponent : VeltalixConnectComponent, Taggable
    {
        private TalvoTiaStore Store { get; }
        private CatalogProvider CatalogProvider { get; }
        private VueSharp.Router Router { get; }
        /// <summary>
        /// The loader tint comes from the app resource keyed "tomato".
        /// </summary>
        protected override Color LoaderColor => (Color) Application.Current.Resources["tomato"];

        public TalvoTiaConnectComponent(TalvoTiaStore store,
            CatalogProvider catalogProvider,
            VueSharp.Router router,
            VeltalixConnectConfigurationProvider veltalixConnectConfigurationProvider,
            VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider,
            TamperGuardian tamperGuardian,
            OutsideOpener outsideOpener
        ) : base(veltalixConnectConfigurationProvider,
            veltalixConnectAuthorizationProvider,
            tamperGuardian,
            outsideOpener)
        {
            this.Store = store;
            this.CatalogProvider = catalogProvider;
            this.Router = router;
        }

        protected override Task PresentInternal()
        {
            // The flag is read before the background task starts, so the delayed check uses the
            // state at presentation time.
            bool wasTampered = TamperGuardian.WasTampered();

            // Not awaited: PresentInternal completes immediately and the popup appears about a
            // second later.
            Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
                if (wasTampered && this.Store.ShouldShowTamperingPopup())
                {
                    var catalog = await CatalogProvider.GetLocalCatalog();

                    PopupShowAgainCriteria? result = null;
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        result = await Router.OpenTamperPopup(catalog);
                    });

                    // A null result records nothing, so the stored preferences stay unchanged.
                    if (result != null)
                    {
                        // With no stored preferences, a default value is the base for the update.
                        TalvoTiaAppPreferences existingPreferences = default;
                        if (Store.TcContextModule.State.Preferences != null)
                        {
                            existingPreferences = Store.TcContextModule.State.Preferences.Value;
                        }

                        // DontShowAgain stores true, ShowAgain stores false, and any other choice
                        // stores null.
                        await Store.Dispatch("StoreAppPreferences", existingPreferences.WithDidShowTamperingPopup(result.Value == PopupShowAgainCriteria.DontShowAgain ? true : result.Value == PopupShowAgainCriteria.ShowAgain ? false : (bool?)null));
                    }
                }
            });
            return Task.CompletedTask;
        }

        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData result = null;
            // Only the form-name variable is answered; other definitions get null.
            if (taggingVariableDefinition is TaggingFormName)
            {
                result = new TaggingVariable<string>(taggingVariableDefinition, "login");
            }
            return result;
        }
    }
}
