/*
 * Runs a two-step change-password screen: a PIN keypad step, then a form with new and confirmed
 * password entries. The caller passes three callbacks through Configure. Edits to either entry
 * send both texts to one callback, the confirm button awaits another, and the PIN-forgotten label
 * calls the third. The Show methods switch sections by setting visibility flags and the subtitle
 * on OwnContext, which is the binding context of LayoutContainer. They also record Step, which
 * ApplyLocalization and ShowError read to act on the visible step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NGettext;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Veltalix.Model.Core;
using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Ux
{
    public partial class NewPasswordPresenter : PushablePresenter, LocalizableElement, OverlayHost
    {
        /// <summary>
        /// The presenter itself is the layout that hosts overlays; `new` hides the inherited member
        /// of the same name.
        /// </summary>
        public new AbsoluteLayout OverlayContainer => this;

        #region Properties

        private Func<string, string, Task> actOnConfirmPasswordTapped;
        private Func<string, string, Task> ActOnConfirmPasswordTapped
        {
            get => actOnConfirmPasswordTapped;
            set
            {
                // Delegate equality compares target and method, so assigning the same handler
                // again raises no PropertyChanged.
                if (object.Equals(actOnConfirmPasswordTapped, value)) return;
                actOnConfirmPasswordTapped = value;
                OnPropertyChanged();
            }
        }

        private Action<string, string> actOnPasswordsTextChanged;
        private Action<string, string> ActOnPasswordsTextChanged
        {
            get => actOnPasswordsTextChanged;
            set
            {
                if (object.Equals(actOnPasswordsTextChanged, value)) return;
                actOnPasswordsTextChanged = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Separate view model for the inner layout, holding section visibility, subtitle and error
        /// state, while the presenter stays the binding context of itself.
        /// </summary>
        private Context ownContext;
        private Context OwnContext
        {
            get => ownContext;
            set
            {
                if (object.Equals(ownContext, value)) return;
                ownContext = value;
                OnPropertyChanged();
            }
        }

        private Action onPinForgottenPressed;
        private Action OnPinForgottenPressed
        {
            get => onPinForgottenPressed;
            set
            {
                if (object.Equals(onPinForgottenPressed, value)) return;
                onPinForgottenPressed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tells ApplyLocalization which subtitle to show and tells ShowError whether to hide the
        /// PIN-forgotten link.
        /// </summary>
        private ChangePasswordStep step;
        private ChangePasswordStep Step
        {
            get => step;
            set
            {
                if (step == value) return;
                step = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exposes the keypad, its display and its button, so the caller can drive the PIN step
        /// directly.
        /// </summary>
        public PinKeypad Keypad => PinKeypad;
        public PinKeypadDisplay Display => PinDisplay;
        public VeltalixKeypadCta Cta => PinCTAButton;

        /// <summary>
        /// Localized subtitles are cached here so the Show methods can swap OwnContext.Subtitle
        /// without a catalog.
        /// </summary>
        private string pinSubtitle;
        private string PinSubtitle
        {
            get => pinSubtitle;
            set
            {
                if (string.Equals(pinSubtitle, value, StringComparison.Ordinal)) return;
                pinSubtitle = value;
                OnPropertyChanged();
            }
        }

        private string changePasswordSubtitle;
        private string ChangePasswordSubtitle
        {
            get => changePasswordSubtitle;
            set
            {
                if (string.Equals(changePasswordSubtitle, value, StringComparison.Ordinal)) return;
                changePasswordSubtitle = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public NewPasswordPresenter()
        {
            InitializeComponent();

            // OwnContext must exist before it is assigned as LayoutContainer's binding context;
            // the presenter then binds to itself for its own properties.
            OwnContext = new Context();
            LayoutContainer.BindingContext = OwnContext;
            BindingContext = this;
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            NavBar.Title = catalog.GetString("Modifica password");
            TitleLabel.Text = catalog.GetString("Crea una password");
            NewPasswordTitle.Text = catalog.GetString("Nuova password");
            ConfirmNewPasswordTitle.Text = catalog.GetString("Conferma nuova password");
            NewPasswordEntry.Placeholder = catalog.GetString("Nuova password");
            ConfirmedNewPasswordEntry.Placeholder = catalog.GetString("Conferma nuova password");
            Button.ButtonText = catalog.GetString("Conferma").ToUpper();
            PinCTAButton.ButtonText = catalog.GetString("Continua").ToUpper();
            PinSubtitle = catalog.GetString("Inserisci PIN");
            ChangePasswordSubtitle = catalog.GetString("Scegli la nuova password per il tuo account");
            PinForgottenLabel.Text = catalog.GetString("PIN dimenticato?");

            // OwnContext.Subtitle holds a copied string, not a binding, so after a language change
            // it is refreshed for the current step. On the password step it gets the new
            // ChangePasswordSubtitle.
            if (Step == ChangePasswordStep.Pin)
            {
                OwnContext.Subtitle = PinSubtitle;
            }
            else
            {
                OwnContext.Subtitle = ChangePasswordSubtitle;
            }

            GuideTitlelabel.Text = catalog.GetString("La Password deve:");
            FirstRulePasswordLabel.HtmlText = catalog.GetString("avere una lunghezza <b>compresa tra 8 e 20 caratteri </b>");
            SecondRulePasswordLabel.HtmlText = catalog.GetString("contenere almeno un carattere <b>minuscolo</b>, uno <b>maiuscolo</b>, un carattere <b>numerico</b> e un carattere <b>speciale</b> compreso fra i seguenti _ . ! @ $ * = - ? .");
            ThirdRulePasswordLabel.HtmlText = catalog.GetString("<b>essere differente da quelle precedentemente utilizzate</b>");
        }

        /// <summary>
        /// Calling this again replaces all three callbacks. The confirm button is wired to
        /// HandleConfirmButtonClicked here, so taps before Configure do nothing.
        /// </summary>
        public void Configure(
            Func<string, string, Task> actOnConfirmPasswordTapped,
            Action<string, string> actOnPasswordsTextChanged,
            Action onPinForgottenPressed)
        {
            ActOnConfirmPasswordTapped = actOnConfirmPasswordTapped;
            ActOnPasswordsTextChanged = actOnPasswordsTextChanged;
            OnPinForgottenPressed = onPinForgottenPressed;

            Button.Configure(HandleConfirmButtonClicked, true);
        }

        private async Task HandleConfirmButtonClicked()
        {
            // With no callback set, a tap does nothing. Either text can be null after Initialize.
            if (ActOnConfirmPasswordTapped != null)
            {
                await ActOnConfirmPasswordTapped(NewPasswordEntry.Text, ConfirmedNewPasswordEntry.Text);
            }
        }

        /// <summary>
        /// Clearing the entries can raise TextChanged, which passes nulls to the callback.
        /// Disabling the button afterwards means it ends disabled even if that callback calls
        /// Update(true).
        /// </summary>
        public void Initialize()
        {
            NewPasswordEntry.Text = null;
            ConfirmedNewPasswordEntry.Text = null;
            Button.IsEnabled = false;
        }

        /// <summary>
        /// The caller decides validity, typically from the texts it gets in
        /// ActOnPasswordsTextChanged.
        /// </summary>
        public void Update(bool canSubmit)
        {
            Button.IsEnabled = canSubmit;
        }
        
        private void NewPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The floating title shows only while the entry holds at least one character: null or
            // "" gives opacity 0, and "a" gives 1.
            NewPasswordTitle.Opacity = NewPasswordEntry.Text?.Any() == true ? 1 : 0;

            if (ActOnPasswordsTextChanged != null)
            {
                // Both texts are sent on every edit of either field, so the callback can check
                // them as a pair, for example whether they match.
                ActOnPasswordsTextChanged(NewPasswordEntry.Text, ConfirmedNewPasswordEntry.Text);
            }
        }

        private void ConfirmedNewPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConfirmNewPasswordTitle.Opacity = ConfirmedNewPasswordEntry.Text?.Any() == true ? 1 : 0;

            if (ActOnPasswordsTextChanged != null)
            {
                ActOnPasswordsTextChanged(NewPasswordEntry.Text, ConfirmedNewPasswordEntry.Text);
            }
        }
        
        private void PinForgotten_Tapped(object sender, EventArgs e)
        {
            if (OnPinForgottenPressed != null)
            {
                OnPinForgottenPressed();
            }
        }

        #region Actions
        
        public void ShowPinKeypad()
        {
            // Entering the PIN step hides any earlier error and shows the PIN-forgotten link
            // again, which ShowError may have hidden.
            OwnContext.IsEntrySectionVisible = false;
            OwnContext.Subtitle = PinSubtitle;
            OwnContext.IsErrorLabelVisible = false;
            OwnContext.IsPinForgottenVisible = true;
            OwnContext.IsPinSectionVisible = true;
            Step = ChangePasswordStep.Pin;
        }

        public void ShowPasswordForm()
        {
            // Only the section flags, subtitle and Step change here; the error label and
            // PIN-forgotten flags keep their current values.
            OwnContext.IsPinSectionVisible = false;
            OwnContext.Subtitle = ChangePasswordSubtitle;
            OwnContext.IsEntrySectionVisible = true;
            Step = ChangePasswordStep.Password;
        }

        public void ShowError(string errorText)
        {
            // On the PIN step the PIN-forgotten link is hidden while the error shows;
            // ShowPinKeypad is what makes it visible again.
            if (Step == ChangePasswordStep.Pin)
            {
                OwnContext.IsPinForgottenVisible = false;
            }

            OwnContext.ErrorText = errorText;
            OwnContext.IsErrorLabelVisible = true;
        }

        #endregion
    }
}
