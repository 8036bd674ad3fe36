/*
 * Lists inbox notifications grouped by day and keeps the list in sync with read state. The
 * presenter calls HandleLoad, which dispatches PopulateInbox, copies the store's notifications
 * into the local Notifications list, groups them by day and sends the groups to the presenter.
 * Tapping a cell pushes the detail screen and awaits the item it returns. If the item's read state
 * changed, the local entry and that single cell are updated in place. The local list is shared by
 * loading, grouping and tap handling, so it must be loaded before taps can find anything.
 */
using System;
using Veltalix.Forms;
using System.Collections.Generic;
using VueSharp;
using Xamarin.Forms;
using TalvoTia.Ux;
using TalvoTia.Store;
using TalvoTia.ViewModel;
using Veltalix.Forms.Model;
using System.Threading.Tasks;
using System.Linq;
using NGettext;
using TalvoTia.Xform;
using Veltalix.Forms.Model.Core;
using Veltalix.Provider.Core;

namespace TalvoTia.Vue
{
    public class NotificationsComponent : PushableComponent<bool, bool>, Taggable
    {
        private Router Router { get; }
        private CatalogProvider CatalogProvider { get; }
        private TalvoTiaStore Store { get; }
        /// <summary>
        /// Local copy of the inbox. Tap handling finds and replaces entries here, not in the store.
        /// </summary>
        private List<InboxItem> Notifications { get; set; }
        private NotificationsPresenter NotificationsPresenter => Presenter as NotificationsPresenter;

        public NotificationsComponent(
            Router router,
            CatalogProvider catalogProvider,
            TalvoTiaStore store)
        {
            Router = router;
            CatalogProvider = catalogProvider;
            Store = store;
            // Starts empty, so a tap before the first load finds nothing.
            Notifications = new List<InboxItem>();
        }

        protected override async Task Configure(bool state)
        {
            // Registers HandleLoad for loading and HandleNotificationCellTapped for cell taps.
            NotificationsPresenter.Configure(HandleLoad, HandleNotificationCellTapped);
            // Initialize runs before Configure, so the inbox is loaded once the handlers are set.
            NotificationsPresenter.Initialize();
            await base.Configure(state);
        }

        public override void PushedAgain()
        {
        }

        protected override Presenter CreatePresenter()
        {
            return new NotificationsPresenter();
        }

        protected override Task Initialize(bool state)
        {
            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        public override async void OnBackTapped()
        {
            await Router.PopComponent<NotificationsComponent>(true);
            CompletionSource?.TrySetResult(true);
        }

        private async Task HandleLoad()
        {
            await Store.Dispatch("PopulateInbox");
            var notifications = Store.State.InboxState.Notifications;
            // ToList builds a new list, so replacing an entry later does not touch the store's
            // collection.
            this.Notifications = notifications.ToList();
            await UpdateList();
        }

        private async Task UpdateList()
        {
            var inboxsVMsPerDay = CreateViewModelsForNotificationsPerDays(Notifications);
            // Awaits the grouping, including the catalog load it awaits, without blocking the UI thread.
            NotificationsPresenter.SetNotificationsVMs(await inboxsVMsPerDay);
        }

        public async void HandleNotificationCellTapped(DisplayNotificationCell vm)
        {
            InboxItem? notification = Notifications.Find(n => n.Id == vm.Id);
            if (notification != null)
            {
                //Uso il deferred per creare la pagina di dettaglio, ma mandarla in stack per non ripristinare lo stack di navigazione
                //perchè l'applicazione ha subito problemi di ripristino con l'stack a 4 livelli.
                //Il deferred mi notifica quando la pagina di dettaglio viene chiusa.
                var notificationRead = await Router.PushFullScreenComponent<NotificationDetailComponent, InboxItem, InboxItem>(notification.Value);

                if (notificationRead.Id != null)
                {
                    // A changed read flag is what triggers the update. An unchanged flag leaves
                    // both the list and the cell as they are.
                    if (notification.Value.IsRead != notificationRead.IsRead)
                    {
                        //La notifica attuale è stata letta, quindi aggiorno la lista visuale
                        //Le operazioni sono diverse perchè i list item potrebbero essere cambiati
                        var notificationIndex = Notifications.FindIndex(n => n.Id == notification.Value.Id);
                        Notifications[notificationIndex] = notificationRead;
                        NotificationsPresenter.UpdateNotificationVM(notificationRead.ToDisplayNotificationCell());
                    }
                }
            }
        }

        /// <summary>
        /// Walks the items in the given order and opens a new group whenever an item's date (time
        /// ignored) differs from the previous item's date. For example, items dated 3 Jan 10:00, 3
        /// Jan 18:00 and 2 Jan give two groups, of two items and one item. Equal dates that are not
        /// adjacent land in separate groups. A null list gives an empty result.
        /// </summary>
        public async Task<List<NotificationsViewModelsPerDay>> CreateViewModelsForNotificationsPerDays(List<InboxItem> notifications)
        {
            InboxItem? previous = null;

            NotificationsViewModelsPerDay notificationsVMPerDay = null;

            List<NotificationsViewModelsPerDay> vmsPerDays = new List<NotificationsViewModelsPerDay>();

            if (notifications != null)
            {
                var localCatalog = await CatalogProvider.GetLocalCatalog();

                foreach (var item in notifications)
                {
                    // Two missing dates compare as equal, so consecutive undated items share a
                    // single "In primo piano" group.
                    if (previous == null || previous?.SentDate?.Date != item.SentDate?.Date)
                    {
                        // In a custom date format "/" is the culture's date separator, so the
                        // header can use another separator character.
                        var notificationsPerDayHeaderText = item.SentDate?.ToString("dd/MM/yyyy") ?? localCatalog.GetString("In primo piano");
                        
                        notificationsVMPerDay = new NotificationsViewModelsPerDay(notificationsPerDayHeaderText);

                        vmsPerDays.Add(notificationsVMPerDay);
                    }

                    var voucherVM = item.ToDisplayNotificationCell();

                    // Never null here, because the first item always opens a group.
                    notificationsVMPerDay.Add(voucherVM);

                    previous = item;
                }
            }

            return vmsPerDays;
        }

        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            return null;
        }
    }
}
