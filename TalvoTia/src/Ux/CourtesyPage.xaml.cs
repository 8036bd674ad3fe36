/*
 * Shows an error screen with a retry button and an optional link back to sign-in. Callers supply
 * the two reactions through Configure, then choose the message and link visibility through
 * Initialize. Retry turns the button's loading state on, and OnPresent turns it off again when the
 * page is shown.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using NGettext;
using TalvoTia.Model;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CourtesyPage : ContentPage, AutoConnectPresenter, Presenter, LocalizableElement, OverlayHost
    {
        private Func<Task> actOnRetry;
        private Action actOnBackToSignin;

        private Func<Task> ActOnRetry
        {
            get => actOnRetry;
            set
            {
                // Delegate equality check, so reassigning the same callback raises no property
                // change.
                if (Equals(ActOnRetry, value))
                {
                    return;
                }

                actOnRetry = value;
                OnPropertyChanged();
            }
        }

        private Action ActOnBackToSignin
        {
            get => actOnBackToSignin;
            set
            {
                if (Equals(ActOnBackToSignin, value))
                {
                    return;
                }

                actOnBackToSignin = value;
                OnPropertyChanged();
            }
        }
        public AbsoluteLayout OverlayContainer => Root;
        public AbsoluteLayout AutoLayout => XAutoLayout;

        public CourtesyPage()
        {
            InitializeComponent();
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            Or.Text = catalog.GetString("Oppure");
            Ops.Text = catalog.GetString("Ops qualcosa è andato storto!");
            CouldNot.Text = catalog.GetString("Non siamo riusciti a recuperare i dati inseriti");
            NoWallet.Text = catalog.GetString("Non ci sono conti disponibili");
            // The translated retry label is upper-cased after lookup, so catalog entries stay in
            // normal case.
            Retry.ButtonText = catalog.GetString("Riprova").ToUpper();
            BackToSignin.Text = catalog.GetString("Torna alla login");
        }

        public void Configure(Func<Task> actOnRetry, Action actOnBackToSignin)
        {
            // Stored through the properties so listeners are notified; a null callback is accepted
            // and checked at use.
            ActOnRetry = actOnRetry;
            ActOnBackToSignin = actOnBackToSignin;
            Retry.Configure(HandleRetryClicked, false);
        }

        public void Initialize(CourtesyPageConfiguration configuration)
        {
            // Exactly one of the two messages is visible, chosen by whether the context has no
            // account.
            CouldNot.IsVisible = !configuration.IsNoAccountContext;
            NoWallet.IsVisible = configuration.IsNoAccountContext;
            OrBackToSignin.IsVisible = configuration.CanGoBackToSignin;
        }

        public void OnPresent()
        {
            // Clears the loading state left on by an earlier retry, since the retry handler never
            // turns it off itself.
            Retry.SetLoading(false);
        }

        private async Task HandleRetryClicked()
        {
            Retry.SetLoading(true);
            // With no retry callback the button still shows loading until the next OnPresent.
            if (ActOnRetry != null)
            {
                await ActOnRetry.Invoke();
            }
        }

        private void HandleBackToSigninTapped(object sender, EventArgs e)
        {
            // Does nothing when no sign-in callback was configured.
            ActOnBackToSignin?.Invoke();
        }
    }
}
