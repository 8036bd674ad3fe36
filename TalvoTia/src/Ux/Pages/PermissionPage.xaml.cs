/*
 * Shows a permission request screen for a single permission type, with a continue button and a
 * tappable "no thanks" label, and hands the actual work to callbacks supplied by the caller.
 * Configure stores the callbacks and wires the button, Initialize sets the permission and the
 * customer header, and ApplyLocalization picks the icon and texts from the current Permission. A
 * continue tap sets a busy flag that only OnPresent clears, so the button acts once per
 * presentation.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using NGettext;
using TalvoTia.Vue;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux.Pages
{
    public partial class PermissionPage : ContentPage, AutoConnectPresenter, Presenter, LocalizableElement
    {
        private PermissionType permission;
        private Func<PermissionType, Task> actOnActivate;
        private Func<PermissionType, Task> actOnDeny;
        /// <summary>
        /// Set on a continue tap and cleared only in OnPresent.
        /// </summary>
        private bool isActing;

        /// <summary>
        /// Рermission type
        /// </summary>
        private PermissionType Permission
        {
            get => permission;
            set
            {
                // Skips PropertyChanged when the value is unchanged, so re-initializing with the
                // same type raises no notification.
                if (permission == value)
                {
                    return;
                }

                permission = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Action for btn "Activate"
        /// <para>Action's parameter - Permission</para>
        /// </summary>
        private Func<PermissionType, Task> ActOnActivate
        {
            get => actOnActivate;
            set
            {
                // Delegate equality compares target and method, so assigning the same callback
                // again raises no notification.
                if (Equals(ActOnActivate, value))
                {
                    return;
                }

                actOnActivate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Action for btn "NoThanks"
        /// <para>Action's parameter - Permission</para>
        /// </summary>
        private Func<PermissionType, Task> ActOnDeny
        {
            get => actOnDeny;
            set
            {
                if (Equals(ActOnDeny, value))
                {
                    return;
                }

                actOnDeny = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Is active action
        /// </summary>

        private bool IsActing
        {
            get => isActing;
            set
            {
                if (isActing == value)
                {
                    return;
                }

                isActing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reflects the upper-cased text set in ApplyLocalization, or the button's earlier text
        /// before that runs.
        /// </summary>
        public string EnableButtonText => EnableButton.ButtonText;

        public AbsoluteLayout AutoLayout => XAutoLayout;

        public PermissionPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Connect actions to buttons
        /// </summary>
        /// <param name="actOnActivate"> Action for btn "Activate" (parameter - Permission)</param>
        /// <param name="actOnDeny"> Action for btn "NoThanks" (parameter - Permission)</param>
        public void Configure(Func<PermissionType, Task> actOnActivate, Func<PermissionType, Task> actOnDeny)
        {
            ActOnActivate = actOnActivate;
            ActOnDeny = actOnDeny;
            // The button invokes HandleEnableButtonClicked, which reads ActOnActivate at tap time,
            // so the callbacks set above are what it uses.
            EnableButton.Configure(HandleEnableButtonClicked, true);
        }

        /// <summary>
        /// Setting customer heading info and permission type
        /// </summary>
        /// <param name="customer">Customer to display in the heading</param>
        /// <param name="permission">Permission type</param>
        public void Initialize(DisplayCustomer customer, PermissionType permission, bool showInScreenDenyButton)
        {
            Permission = permission;
            CustomerInfo.Initialize(customer, true, false);
        }

        public void OnPresent()
        {
            // Re-enables the continue path when the page is shown again, for example after
            // returning from the system prompt.
            IsActing = false;
            EnableButton.SetLoading(false);
        }

        public void SetUp()
        {
        }

        public void ApplyLocalization(ICatalog catalog)
        {

            EnableButton.ButtonText = catalog.GetString("Continua").ToUpper();

            // Texts follow Permission as it is when this runs, so calling it before Initialize
            // shows the previous type's texts. Any other permission type leaves the icon, title
            // and description unchanged.
            if (Permission == PermissionType.Position)
            {
                PermissionIcon.Source = ImageSource.FromFile("icon_permission_pin");
                Type.Text = catalog.GetString("Accesso alla tua posizione");
                Description.Text = catalog.GetString(
                    "Attiva l’accesso della tua posizione per l’App TicketCompliments. Questo ti consentirà di trovare sempre gli esercizi convenzionati più vicini dove spendere i tuoi Ticket Compliments.");
            }
            else if (Permission == PermissionType.Notification)
            {
                PermissionIcon.Source = ImageSource.FromFile("icon_permission_notification");
                Type.Text = catalog.GetString("Attivazione notifiche");
                Description.Text = catalog.GetString(
                    "Per avere il massimo dall’App TicketCompliments, effettuare i pagamenti e avere informazioni rilevanti sul prodotto e per gestire al meglio l’App, attiva il servizio notifiche.");
            }

            CustomerInfo.ApplyLocalization(catalog);
        }

        private async Task HandleEnableButtonClicked()
        {
            // Ignores taps while a previous activation is still marked as active.
            if (IsActing)
                return;

            // Loading and the busy flag are set before awaiting, so a second tap during the
            // callback is dropped.
            EnableButton.SetLoading(true);
            IsActing = true;

            // With no callback, the button stays loading and IsActing stays true until OnPresent.
            if (ActOnActivate != null)
            {
                await ActOnActivate(Permission);
            }
        }

        private void NoThanksLabel_Tapped(object sender, EventArgs e)
        {
            if (ActOnDeny != null)
            {
                // The returned task is not awaited and there is no busy check, so each tap invokes
                // the callback again.
                ActOnDeny(Permission);
            }
        }
    }
}
