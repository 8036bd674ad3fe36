/*
 * Shows one inbox notification and reports it back to the caller once it has been read. Initialize
 * stores the item and sends a formatted date header and the HTML body to the presenter. A button
 * tap inside the content opens the tapped action URL in the browser or through the platform
 * launcher. On back, the item is marked read in the store, reread from the inbox state, and
 * returned through the completion source, so the caller can refresh its list.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Provider.Core;
using NGettext;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Ux;
using VueSharp;
using Xamarin.Essentials;

namespace TalvoTia.Vue
{
    public class NotificationDetailComponent : PushableComponent<InboxItem, InboxItem>, Taggable
    {
        private Router Router { get; }
        private CatalogProvider CatalogProvider { get; }
        private TalvoTiaStore Store { get; }
        private NotificationDetailPresenter NotificationDetailPresenter => Presenter as NotificationDetailPresenter;
        /// <summary>
        /// Saved in Initialize and used in OnBackTapped to mark and look up the same item.
        /// </summary>
        private InboxItem InboxItem { get; set; }

        public NotificationDetailComponent(
            Router router,
            CatalogProvider catalogProvider,
            TalvoTiaStore store)
        {
            Router = router;
            CatalogProvider = catalogProvider;
            Store = store;
        }

        protected override async Task Configure(InboxItem state)
        {
            NotificationDetailPresenter.Configure(OnInboxMessageButtonTapped);
            await base.Configure(state);
        }

        public override void PushedAgain()
        {
        }

        protected override Presenter CreatePresenter()
        {
            return new NotificationDetailPresenter();
        }

        protected override async Task Initialize(InboxItem state)
        {
            InboxItem = state;
            var localCatalog = await CatalogProvider.GetLocalCatalog();
            var notificationDate = "";
            if (state.SentDate is DateTime sentDate)
            {
                // The month name follows the current culture. For example, a date of 5 March at
                // 14:07 gives "<b>5 March</b>, 14:07" under an English culture.
                notificationDate = string.Format("<b>{0}</b>, {1}", sentDate.ToString("d MMMM"), sentDate.ToString("HH:mm"));
            }
            else
            {
                // Undated items get a localized bold label instead of a date.
                notificationDate = localCatalog.GetString("<b>In primo piano</b>");
            }

            NotificationDetailPresenter.Initialize(notificationDate, state.HtmlContent);
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        public override async void OnBackTapped()
        {

            // Dispatched before the lookup, so the item read back from InboxState carries the
            // updated read state.
            await Store.Dispatch("StoreNotificationAsRead", InboxItem);
            var inboxState = Store.State.InboxState;
            var readNotification = inboxState.GetInboxItemById(InboxItem.Id);
            await Router.PopComponent<NotificationDetailComponent>(true);
            // If the item is no longer in the inbox, no result is set on the completion source.
            if (readNotification != null)
                CompletionSource.TrySetResult((InboxItem)readNotification);
        }

        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            return null;
        }

        //Metodo async void perchè è un evento lanciato dalla view
        private async void OnInboxMessageButtonTapped(string apxActionUrlString)
        {
            // The Uri constructor throws UriFormatException for a string that is not an absolute
            // URI.
            var apxActionUrl = new Uri(apxActionUrlString);

            var queryParams = HttpUtility.ParseQueryString(apxActionUrl.Query);

            // The host only decides how the target is opened. The target itself comes from
            // LinkFromMappActionUrl.
            var action = apxActionUrl.LinkFromMappActionUrl();

            // The host is compared after ToLower, so a host of LandingPage also matches. Hosts
            // other than landingpage and deeplink are ignored.
            if (apxActionUrl.Host.ToLower() == "landingpage")
            {
                await Browser.OpenAsync(action);
            }
            else if (apxActionUrl.Host.ToLower() == "deeplink")
            {
                await Launcher.TryOpenAsync(action);
            }
        }
    }
}
