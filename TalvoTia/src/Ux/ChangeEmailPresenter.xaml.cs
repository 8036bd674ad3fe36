/*
 * Code-behind for a two-step change-email screen: the user first sees a PIN keypad, then an email
 * entry form, and the screen's logic lives in callbacks the owner supplies through Configure.
 * Visibility flags, subtitle and error text are kept in a nested Context object bound to
 * LayoutContainer, while Step records which section is showing so that errors and localization act
 * on the right one. Text edits, main-button presses and "PIN forgotten" taps are all forwarded to
 * those callbacks. The expected order is Configure, then Initialize, then ApplyLocalization, then
 * ShowPinKeypad or ShowEmailForm as the flow moves on.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeEmailPresenter : PushablePresenter, Veltalix.Model.Core.LocalizableElement, Veltalix.Forms.Model.Core.OverlayHost
    {
        #region Entry points
        public Veltalix.Forms.Controls.PinKeypad Keypad { get { return PinKeypad; } }
        public Veltalix.Forms.Controls.PinKeypadDisplay Display { get { return PinDisplay; } }
        public Veltalix.Forms.Controls.VeltalixKeypadCta Cta { get { return PinCTAButton; } }
        public string Email { get { return EmailEntry.Text; } }
        /// <summary>
        /// The presenter is itself the AbsoluteLayout that overlays are added to.
        /// </summary>
        public Xamarin.Forms.AbsoluteLayout OverlayContainer { get => this; }
        #endregion

        #region Context

        /// <summary>
        /// Bindable state for the content inside LayoutContainer; the presenter writes its
        /// properties and the XAML reads them.
        /// </summary>
        public class Context: System.ComponentModel.INotifyPropertyChanged
        {
            public Veltalix.Forms.ViewModel.DisplayCustomer User { get; set; }
            public string Subtitle { get; set; }
            public bool IsPinSectionVisible { get; set; }
            public bool IsEntrySectionVisible { get; set; }
            public bool IsPinForgottenVisible { get; set; }
            public string ErrorText { get; set; }
            public bool IsErrorLabelVisible { get; set; }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        }
        #endregion

        #region Access methods
        public ChangeEmailPresenter()
        {
            InitializeComponent();

            // LayoutContainer binds to Context, while the rest of the page binds to the
            // presenter's own members.
            OwnContext = new Context();
            LayoutContainer.BindingContext = OwnContext;
            this.BindingContext = this;
        }

        public void Configure(Action<string> actOnTextChanged, Action onPinForgottenPressed, Func<Task> actOnMainButtonPressed)
        {
            ActOnTextChanged = actOnTextChanged;
            OnPinForgottenPressed = onPinForgottenPressed;
            ActOnMainButtonPressed = actOnMainButtonPressed;

            // Configures MainButton with a wrapper rather than the raw callback, so a press before
            // Configure, or with a null callback, does nothing.
            MainButton.Configure(HandleMainButtonClicked, true);
        }

        /// <summary>
        /// Resets the form for a customer and keeps the main button disabled until the owner calls
        /// Update with true.
        /// </summary>
        public void Initialize(DisplayCustomer customer)
        {
            EmailEntry.Text = null;
            OwnContext.User = customer;
            MainButton.IsEnabled = false;
        }

        public void Update(bool isCommitEnabled)
        {
            MainButton.IsEnabled = isCommitEnabled;
        }

        /// <summary>
        /// Leaves the email section and shows the keypad, clearing any earlier error and showing
        /// the "PIN forgotten" link again.
        /// </summary>
        public void ShowPinKeypad()
        {
            OwnContext.IsEntrySectionVisible = false;

            OwnContext.Subtitle = PinSubtitle;
            OwnContext.IsErrorLabelVisible = false;
            OwnContext.IsPinForgottenVisible = true;
            OwnContext.IsPinSectionVisible = true;
            Step = ChangeEmailStep.Pin;
        }

        /// <summary>
        /// Unlike ShowPinKeypad, this does not hide an error label that is already showing.
        /// </summary>
        public void ShowEmailForm()
        {
            OwnContext.IsPinSectionVisible = false;

            OwnContext.Subtitle = ChangeEmailSubtitle;
            OwnContext.IsEntrySectionVisible = true;
            Step = ChangeEmailStep.Email;
        }

        /// <summary>
        /// On the PIN step, the "PIN forgotten" link is hidden while an error is shown;
        /// ShowPinKeypad is what brings it back.
        /// </summary>
        public void ShowError(string errorText)
        {
            if (Step == ChangeEmailStep.Pin)
                OwnContext.IsPinForgottenVisible = false;

            OwnContext.ErrorText = errorText;
            OwnContext.IsErrorLabelVisible = true;
        }

        #endregion

        #region IL10nElement
        /// <summary>
        /// Must run after Initialize, because it reads OwnContext.User.Email.
        /// </summary>
        public void ApplyLocalization(NGettext.ICatalog catalog)
        {
            NavBar.Title = catalog.GetString("Modifica email di accesso");
            EmailEntry.Placeholder = catalog.GetString("Nuova email di accesso");

            MainButton.ButtonText = catalog.GetString("Conferma").ToUpper();
            PinCTAButton.ButtonText = catalog.GetString("Continua").ToUpper();
            TitleLabel.Text = catalog.GetString("Modifica email");
            PinForgottenLabel.Text = catalog.GetString("PIN dimenticato?");

            PinSubtitle = catalog.GetString("Inserisci PIN");
            // The {0} placeholder is filled with the customer's current address, so the user sees
            // the address they are about to replace.
            ChangeEmailSubtitle = catalog.GetString("La tua email attuale è {0}: per modificarla compila il campo sottostante", OwnContext.User.Email);

            // Both subtitles are cached for later step switches, but the subtitle for the current
            // step is applied at once so it shows the new language.
            if (Step == ChangeEmailStep.Pin)
                OwnContext.Subtitle = PinSubtitle;
            else
                OwnContext.Subtitle = ChangeEmailSubtitle;
        }
        #endregion

        #region Private members
        private Context OwnContext { get; set; }
        private Action<string> ActOnTextChanged { get; set; }

        private Func<Task> ActOnMainButtonPressed { get; set; }
        private Action OnPinForgottenPressed { get; set; }

        /// <summary>
        /// Starts on Pin, so ApplyLocalization and ShowError treat a fresh screen as being on the
        /// PIN step.
        /// </summary>
        private ChangeEmailStep Step { get; set; } = ChangeEmailStep.Pin;
        private string PinSubtitle { get; set; }
        private string ChangeEmailSubtitle { get; set; }

        private async Task HandleMainButtonClicked()
        {
            if (ActOnMainButtonPressed != null)
                await ActOnMainButtonPressed();
        }

        /// <summary>
        /// Passes the entry's new text to the owner, which decides whether to enable the commit
        /// button through Update.
        /// </summary>
        private void EmailEntry_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (ActOnTextChanged != null)
                ActOnTextChanged?.Invoke(e.NewTextValue);
        }

        private void PinForgotten_Tapped(object sender, EventArgs e)
        {
            if (OnPinForgottenPressed != null)
                OnPinForgottenPressed?.Invoke();
        }
        #endregion

        #region Constants

        private enum ChangeEmailStep
        {
            Pin,
            Email
        }

        #endregion
    }
}
