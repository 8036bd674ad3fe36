/*
 * Asks the user to grant either push notifications or location access, stores the answer as
 * location and push preferences, and sends a tagging event for each tap. Initialize keeps the
 * requested permission type, which HandleDeny and GetTagData read later, and passes the display
 * customer to the page. HandleActivate and HandleDeny each build a LocationAndPushPreferences that
 * carries over the stored answer for the other permission. They dispatch it as
 * StoreLocationAndPushPreferences and then complete the component with true, whatever the user
 * chose.
 */
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Xform;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Ux.Pages;
using VueSharp;
using Xamarin.Essentials;

namespace TalvoTia.Vue
{
    public class PermissionComponent : MainPageComponent<PermissionType, bool>, Taggable
    {
        public PermissionComponent(TalvoTiaStore store, Tagger tagger, Pusher pusher, CatalogProvider catalogProvider)
        {
            Store = store;
            Tagger = tagger;
            Pusher = pusher;
            CatalogProvider = catalogProvider;
        }

        private PermissionPage PermissionPage => Presenter as PermissionPage;
        private TalvoTiaStore Store { get; }
        private PermissionType PermissionType { get; set; }
        private Tagger Tagger { get; }
        private Pusher Pusher { get; }
        private CatalogProvider CatalogProvider { get; }

        protected override Task Configure(PermissionType state)
        {
            PermissionPage.Configure(HandleActivate, HandleDeny);

            return Task.CompletedTask;
        }

        protected override Presenter CreatePresenter()
        {
            return new PermissionPage();
        }

        protected override Task Initialize(PermissionType state)
        {
            // The cast to Customer throws when the current utilizer is not a TalvoTiaCustomer, so
            // this screen expects one to be signed in.
            var customer = ((Customer)(Store.State.ProfileState.CurrentUtilizer as TalvoTiaCustomer?)).ToDisplayCustomer();
            PermissionType = state;
            // Only Notification hides the large text; Position and any other value show it.
            bool showBigText = PermissionType switch {
                PermissionType.Notification => false, PermissionType.Position => true, _ => true, };
            PermissionPage.Initialize(customer, state, showBigText);

            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            PermissionPage.OnPresent();

            return Task.CompletedTask;
        }

        private async Task HandleActivate(PermissionType permission)
        {
            var eventNames = new[] {"action"};

            LocationAndPushPreferences? newPreferences = null;

            switch (permission)
            {
                case PermissionType.Notification:
                    // The push prompt result sets both the stored DidDenyPush value and the tagged
                    // label: the lowercased button text when enabled, "deny" otherwise.
                    var isPushEnabled = await Pusher.TryEngage();
                    //if the user already denied location we preserve that info
                    var didDenyLocation = Store.ProfileModule.State.CustomerPreferences?.DidDenyLocation;
                    // With no stored preferences, DidDenyLocation stays null and the popup flag
                    // becomes false.
                    newPreferences = new LocationAndPushPreferences(didDenyLocation, Store.ProfileModule.State.CustomerPreferences?.DidShowLocationPermissionPopup == true, !isPushEnabled);
                    
                    Tagger.TagEvent(new TaggingEventDefinition(eventNames, "tap", "notifiche", isPushEnabled
                            ? PermissionPage.EnableButtonText.ToLower()
                            : "deny"), this, null, null);
                    
                    break;
                case PermissionType.Position:
                    var didShowLocationPermissionPopup = Store.ProfileModule.State.CustomerPreferences?.DidShowLocationPermissionPopup == true;
                    PermissionStatus locationStatus;
                    // The status is checked first, so a permission that is already granted needs
                    // no prompt.
                    locationStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    var isLocationGranted = locationStatus == PermissionStatus.Granted;
                    if (locationStatus != PermissionStatus.Granted)
                    {
                        // On iOS a Denied status skips the request and leaves the popup flag as
                        // stored. On other platforms, and for any status other than Denied, the
                        // system request is made and the popup counts as shown. For example,
                        // Denied on Android leads to a new prompt, while Denied on iOS stores
                        // DidDenyLocation true with no prompt.
                        if (locationStatus != PermissionStatus.Denied || DeviceInfo.Platform != DevicePlatform.iOS)
                        {
                            locationStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                            didShowLocationPermissionPopup = true;
                            isLocationGranted = locationStatus == PermissionStatus.Granted;
                        }
                    }
                    //if the user already denied push we preserve that info
                    var didDenyNotifications = Store.ProfileModule.State.CustomerPreferences?.DidDenyPush;
                    //The condition to mark the popup as shown serve to not break the logic that handles the privacy banner and make sure that activation from settings
                    //in iOS doesn't trigger the banner to be shown
                    if (isLocationGranted && !didShowLocationPermissionPopup)
                    {
                        didShowLocationPermissionPopup = true;
                    }
                    // DidDenyLocation is the negation of the grant, so it is never null after a
                    // Position activation, while the push answer is copied from the store.
                    newPreferences = new LocationAndPushPreferences(!isLocationGranted, didShowLocationPermissionPopup, didDenyNotifications);
                    
                    Tagger.TagEvent(new TaggingEventDefinition(eventNames, "tap", "posizione", PermissionPage.EnableButtonText.ToLower()), this, null, null);
                    break;
            }
            // For a permission type other than the two cases handled above, newPreferences is
            // still null when it is dispatched.
            await Store.Dispatch("StoreLocationAndPushPreferences", newPreferences);

            CompletionSource.TrySetResult(true);
        }

        private async Task HandleDeny(PermissionType permission)
        {
            var eventNames = new[] {"action"};

            // The tagging check reads the type stored by Initialize, while the preferences below
            // follow the permission argument.
            if (PermissionType == PermissionType.Position)
            {
                var message = (await CatalogProvider.GetLocalCatalog()).GetString("No grazie");
                Tagger.TagEvent(new TaggingEventDefinition(eventNames, "tap", "posizione",
                    message), this, null, null); 
            }

            LocationAndPushPreferences? newPreferences = null;
            
            // False when no preferences are stored, so declining before any prompt does not mark
            // the location popup as shown.
            var didShowLocationPermissionPopup = Store.ProfileModule.State.CustomerPreferences != null && Store.ProfileModule.State.CustomerPreferences.Value.DidShowLocationPermissionPopup;
            if (permission == PermissionType.Position)
            {
                // Declining location marks it denied without calling the system prompt and keeps
                // the stored push answer.
                newPreferences = new LocationAndPushPreferences(didDenyLocation: true,didShowLocationPermissionPopup, Store.ProfileModule.State.CustomerPreferences?.DidDenyPush);
            }
            
            // For a Notification denial, newPreferences is still null when it is dispatched.
            await this.Store.Dispatch("StoreLocationAndPushPreferences", newPreferences);

            CompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// Supplies the tagging page name from the permission stored by Initialize; any other
        /// variable definition or permission type yields null.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData tagData = null;
            if (taggingVariableDefinition is TaggingPageName)
                switch (PermissionType)
                {
                    case PermissionType.Notification:
                        tagData = new TaggingVariable<string>(taggingVariableDefinition, "attivazione notifiche");
                        break;
                    case PermissionType.Position:
                        tagData = new TaggingVariable<string>(taggingVariableDefinition, "accesso posizione");
                        break;
                }

            return tagData;
        }
        
        /// <summary>
        /// Immutable value sent to the store. It implements both preference interfaces, so one
        /// dispatch carries the location and push answers together, and its nullable flags let an
        /// unknown answer differ from a recorded one.
        /// </summary>
        private readonly struct LocationAndPushPreferences : LocationPreferences, PushPreferences
        {
            public bool? DidDenyLocation { get; }
            public bool DidShowLocationPermissionPopup { get; }
            public bool? DidDenyPush { get; }

            public LocationAndPushPreferences(bool? didDenyLocation, bool didShowLocationPermissionPopup, bool? didDenyPush)
            {
                DidDenyLocation = didDenyLocation;
                DidShowLocationPermissionPopup = didShowLocationPermissionPopup;
                DidDenyPush = didDenyPush;
            }
        }
    }
}
