/*
 * Home-screen view that passes account and user data to two child boxes, a welcome box and an
 * account balance box, and manages a container of extra views. Configure hands the boxes their tap
 * callbacks, and ApplyLocalization hands them the catalog; both run directly on the calling
 * thread. Every Initialize, Update, state and child-list method instead queues its work with
 * BeginInvokeOnMainThread, so callers on any thread can push data. Size allocation caps the width
 * of two logos. The presenter also acts as its own overlay host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using NGettext;
using TalvoTia.Ux.HomePageControls;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    public partial class HomePresenter : AbsoluteLayout, Presenter, LocalizableElement, OverlayHost
    {
        /// <summary>
        /// Overlays are added straight into this layout, so the presenter is its own overlay
        /// container.
        /// </summary>
        public AbsoluteLayout OverlayContainer => this;

        public HomePresenter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The welcome box receives the notifications-button callback and the balance box receives
        /// the change-account callback.
        /// </summary>
        public void Configure(PushablePresenter.PushDelegate actOnNotificationsButtonTapped, Func<Task> actOnChangeAccount)
        {
            WelcomeBox.Configure(actOnNotificationsButtonTapped);
            AccountBalanceBox.Configure(actOnChangeAccount);
        }

        public void Initialize(string name, bool notificationsButtonIsVisible, bool notificationsBadgeIsVisible)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                WelcomeBox.Initialize(name, notificationsButtonIsVisible, notificationsBadgeIsVisible);
            });
        }

        /// <summary>
        /// Callers that omit type get AccountBalanceBox.Type.Home.
        /// </summary>
        public void Update(decimal amount, string planName, bool hasCampaign, string accountCampaignName, DateTime expirationDate, bool changeAccountIsEnabled, AccountBalanceBox.Type type = AccountBalanceBox.Type.Home)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AccountBalanceBox.Initialize(amount, planName, hasCampaign, accountCampaignName, expirationDate, changeAccountIsEnabled, type);
            });
        }

        /// <summary>
        /// This overload touches only the welcome box's notification button and badge flags and
        /// leaves the balance box as it is.
        /// </summary>
        public void Update(bool notificationsButtonIsVisible, bool notificationsBadgeIsVisible)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                WelcomeBox.Update(notificationsButtonIsVisible, notificationsBadgeIsVisible);
            });
        }

        public void UpdateUserInfoState(ControlState state)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                WelcomeBox.Update(state);
            });
        }

        public void UpdateBalanceState(ControlState state)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AccountBalanceBox.Update(state);
            });
        }

        /// <summary>
        /// The add is queued, so the view appears only once the main thread runs the queued action.
        /// </summary>
        public void AddChildren(View view)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                HomeCompositionContainer.Children.Add(view);
            });
        }

        public bool RemoveChildren(View view)
        {
            var removed = false;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Because of the Contains check, removing a view that is not in the container
                // changes nothing and leaves removed false.
                if (HomeCompositionContainer.Children.Contains(view))
                {
                    HomeCompositionContainer.Children.Remove(view);
                    removed = true;
                }
            });

            return removed;
        }

        public void ClearChildren()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Clearing is also queued, so it runs in order after any adds or removes queued
                // before it.
                HomeCompositionContainer.Children.Clear();
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Xamarin.Forms can call OnSizeAllocated with -1 before a real layout pass, so the
            // caps are applied only once sizes are measured.
            if (width != -1 && height != -1)
            {
                // A width request is set only when the laid-out width is over the cap: a logo 150
                // wide gets a request of 141, while one 120 wide is left alone.
                if (ShoppingLogo.Width > 141)
                    ShoppingLogo.WidthRequest = 141;
                if (TcLogo.Width > 136)
                    TcLogo.WidthRequest = 136;
            }
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            // Both boxes get the same catalog.
            WelcomeBox.ApplyLocalization(catalog);
            AccountBalanceBox.ApplyLocalization(catalog);
        }
    }
}
