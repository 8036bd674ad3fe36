/*
 * Shows notifications grouped by day in a list, with a localized navigation title and an
 * empty-state message. Host code calls Configure to supply an init callback and a tap handler,
 * then Initialize runs that callback. Data arrives through SetNotificationsVMs, which switches
 * between the list and the empty state and hands the day groups to the nested Context, the page's
 * binding context. UpdateNotificationVM swaps a single cell by Id, and selecting a row forwards
 * that cell to the tap handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NGettext;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Veltalix.Model.Core;
using Veltalix.Forms.Model.Core;
using TalvoTia.ViewModel;
using Veltalix.Forms;

namespace TalvoTia.Ux
{
    public partial class NotificationsPresenter :
        PushablePresenter,
        LocalizableElement, OverlayHost
    {
        /// <summary>
        /// Binding context for the page body, holding the day groups the list shows. It raises
        /// PropertyChanged only when the whole collection instance is replaced, while the
        /// ObservableCollection itself reports item adds, removes and clears.
        /// </summary>
        public class Context : INotifyPropertyChanged
        {
            private ObservableCollection<NotificationsViewModelsPerDay> vmPerDays = new ObservableCollection<NotificationsViewModelsPerDay>();

            public ObservableCollection<NotificationsViewModelsPerDay> VmPerDays
            {
                get => vmPerDays;
                set
                {
                    // Skipping the same instance avoids a redundant change notification and
                    // rebinding.
                    if (Equals(vmPerDays, value))
                    {
                        return;
                    }

                    vmPerDays = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VmPerDays)));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public Context()
            {
                VmPerDays = new ObservableCollection<NotificationsViewModelsPerDay>();
            }

            /// <summary>
            /// Replaces the shown day groups with the given ones. The caller's list may be modified
            /// by this method, since its first element can be removed.
            /// </summary>
            public void SetNotificationsVMs(List<NotificationsViewModelsPerDay> newVmPerDays)
            {
                // Clearing keeps the existing collection instance, so the list control receives
                // reset and add collection events instead of a new binding.
                VmPerDays.Clear();
                if(VmPerDays.Any() && newVmPerDays.Any()
                    && newVmPerDays.First().DateString == VmPerDays.Last().DateString)
                {
                    VmPerDays.Last()
                        .ConcatenateWith(newVmPerDays.First());
                    newVmPerDays.RemoveAt(0);
                }
                foreach (var newVmPerDay in newVmPerDays)
                {
                    VmPerDays.Add(newVmPerDay);
                }
            }

            /// <summary>
            /// Finds the first cell with the same Id across all day groups and replaces it in
            /// place, so only that row refreshes. An Id that is not found leaves everything
            /// unchanged.
            /// </summary>
            public void UpdateNotificationVM(DisplayNotificationCell vm)
            {
                foreach (var vmPerDay in VmPerDays)
                {
                    foreach (var notificationVm in vmPerDay)
                    {
                        if (notificationVm.Id == vm.Id)
                        {
                            // The index is looked up on a copy, because the foreach variable
                            // cannot be assigned. For example, a match as the third cell of a
                            // group gives q = 2.
                            var q = vmPerDay.ToList().FindIndex(n => n.Id == vm.Id);
                            vmPerDay[q] = vm;
                            // Returning right after the replacement ends both loops, so
                            // enumeration does not continue over a group that was just modified,
                            // and only the first matching Id is updated.
                            return;
                        }
                    }
                }
            }

            public void Reset()
            {
                // Swapping in a new instance raises PropertyChanged, so bindings move to the empty
                // collection.
                VmPerDays = new ObservableCollection<NotificationsViewModelsPerDay>();
            }
        }

        private Context ownContext;
        private Func<Task> onInit;
        private Action<DisplayNotificationCell> onTap;

        public Context OwnContext
        {
            get => ownContext;
            set
            {
                if (Equals(ownContext, value))
                {
                    return;
                }

                ownContext = value;
                OnPropertyChanged();
            }
        }

        public Func<Task> OnInit
        {
            get => onInit;
            set
            {
                if (Equals(OnInit, value))
                {
                    return;
                }

                onInit = value;
                OnPropertyChanged();
            }
        }

        public Action<DisplayNotificationCell> OnTap
        {
            get => onTap;
            set
            {
                if (Equals(OnTap, value))
                {
                    return;
                }

                onTap = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The presenter itself is the layout that overlays are added to.
        /// </summary>
        public AbsoluteLayout OverlayContainer => this;

        public NotificationsPresenter()
        {
            InitializeComponent();
            // The navigation bar binds to the presenter while the rest of the page binds to the
            // Context, so each sees its own properties.
            NavBar.BindingContext = this;
            OwnContext = new Context();
            BindingContext = OwnContext;
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            NavBar.Title = catalog.GetString("Notifiche");
            EmptyStateLabel.Text = catalog.GetString("Nessuna notifica presente");
        }

        /// <summary>
        /// Must be called before Initialize, which otherwise finds no callback and does nothing.
        /// </summary>
        public void Configure(
            Func<Task> onInit,
            Action<DisplayNotificationCell> onTap)
        {
            OnInit = onInit;
            OnTap = onTap;
        }

        public void Initialize()
        {
            OnInit?.Invoke();
        }

        public void SetNotificationsVMs(
            List<NotificationsViewModelsPerDay> vmPerDays)
        {
            // An empty list only switches to the empty-state view; the context keeps its previous
            // groups, hidden behind it.
            if(vmPerDays.Count > 0)
            {
                SetListViewState();
                OwnContext.SetNotificationsVMs(vmPerDays);
            } else
            {
                SetEmptyState();
            }
        }

        public void UpdateNotificationVM(
            DisplayNotificationCell vm)
            => OwnContext.UpdateNotificationVM(vm);

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again. This raises the event a
            // second time with a null item, which the type check below ignores.
            ListView.SelectedItem = null;
            if (e.SelectedItem is DisplayNotificationCell selectedNotification)
            {
                OnTap?.Invoke(selectedNotification);
            }
        }

        private void SetEmptyState()
        {
            ListView.IsVisible = false;
            EmptyStateLayout.IsVisible = true;
        }

        private void SetListViewState()
        {
            EmptyStateLayout.IsVisible = false;
            ListView.IsVisible = true;
        }
    }
}
