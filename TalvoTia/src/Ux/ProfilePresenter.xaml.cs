/*
 * Drives a profile settings page. The constructor binds a Context object to the page and wires
 * each cell's command to a private handler. Each handler forwards the tap to a delegate the host
 * supplies through Configure, and does nothing while that delegate is null. Initialize fills in
 * customer data and picks the biometric label and icon for the device, Update changes the
 * biometric switch from outside, and ApplyLocalization sets the visible texts from a catalog.
 * ApplyLocalization should run before SetUpAuthentication, because the combined
 * fingerprint-and-face label reads AndString.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Veltalix.Forms.ViewModel;
using Veltalix.Forms;
using Veltalix.Model.Core;
using NGettext;
using PropertyChanged;
using Xamarin.Forms;
using Veltalix.Forms.Model;
using Xamarin.Essentials;

namespace TalvoTia.Ux
{
    public partial class ProfilePresenter : PushablePresenter, LocalizableElement
    {
        /// <summary>
        /// Signature of the biometry callback; it receives the switch's new on/off state.
        /// </summary>
        public delegate void BoolDelegate(bool value);

        /// <summary>
        /// Each text is looked up by its Italian source string; a gettext catalog without a
        /// translation returns the key itself, so the page then shows the Italian text.
        /// </summary>
        public void ApplyLocalization(ICatalog catalog)
        {
            NavBar.Title = catalog.GetString("Profilo");
            ChangeUser.Text = catalog.GetString("Esci");
            PersonalAndConsentCell.Label = catalog.GetString("Dati personali e consensi privacy");
            ModifyEmailCell.Label = catalog.GetString("Modifica email");
            ModifyPasswordCell.Label = catalog.GetString("Modifica password");
            ModifyPinCell.Label = catalog.GetString("Modifica PIN");
            NotificationCell.Label = catalog.GetString("Notifiche");
            GeolocalizationCell.Label = catalog.GetString("Geolocalizzazione");
            TermAndConditionCell.Label = catalog.GetString("Termini e condizioni");
            PrivacyCell.Label = catalog.GetString("Informativa Privacy");
            CreditsLabel.Text = catalog.GetString("Credits");
            AssistanceCell.Label = catalog.GetString("Assistenza");
            // AndString is read only later by SetUpAuthentication, so calling this after
            // Initialize leaves the biometric label built with the earlier value.
            AndString = catalog.GetString(" e ");
        }

        // Actions
        [AddINotifyPropertyChangedInterface]
        public class Context : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public DisplayCustomer Customer { get; set; } = null;
            public Command<bool> BiometrySwitchCommand { get; set; } = null;
            public bool BiometrySwitchIsToggled { get; set; } = false;
            public Command PersonalConsentCommand { get; set; } = null;
            public Command ModifyEmailCommand { get; set; } = null;
            public Command ModifyPasswordCommand { get; set; } = null;
            public Command ModifyPinCommand { get; set; } = null;
            public Command NotificationCommand { get; set; } = null;
            public Command GeolocalizationCommand { get; set; } = null;
            public Command TermAndConditionCommand { get; set; } = null;
            public Command PrivacyCommand { get; set; } = null;
            public Command AssistanceCommand { get; set; } = null;
        }

        public Context OwnContext { get; set; }

        /// <summary>
        /// Set to null for a moment by Configure and Update while the switch is changed in code, so
        /// those changes are not forwarded to the host.
        /// </summary>
        public BoolDelegate OnBiometryActivationStatusChange { get; set; } = null;
        public PushDelegate OnChangePasswordTapped { get; set; } = null;
        public PushDelegate OnChangeEmailTapped { get; set; } = null;
        public PushDelegate OnChangePinTapped { get; set; } = null;
        /// <summary>
        /// Each of these stays null until Configure runs, and every handler below tests for null
        /// before calling.
        /// </summary>
        Action<string> ActOnPersonalConsentTapped { get; set; } = null;
        Action<string> ActOnTermsConditionsTapped { get; set; } = null;
        Action<string> ActOnPrivacyTapped { get; set; } = null;
        Action ActOnNotificationPermissionTapped { get; set; } = null;
        Action ActOnGeolocalizationPermissionTapped { get; set; } = null;
        Action ActOnCreditsTapped { get; set; } = null;
        Action ActOnAssistanceTapped { get; set; } = null;
        Func<Task> ActOnSignoutTapped { get; set; } = null;
        /// <summary>
        /// Empty until ApplyLocalization runs; SetUpAuthentication uses it to join the two
        /// biometric names.
        /// </summary>
        string AndString { get; set; } = "";

        public ProfilePresenter()
        {
            InitializeComponent();
            // Starts with an empty DisplayCustomer so bindings have an object to read before
            // Initialize supplies the real one.
            OwnContext = new Context() { Customer = new DisplayCustomer() };
            BindingContext = OwnContext;
            RootLayout.BindingContext = OwnContext;
            // The commands are assigned after the context is bound; the weaved notifications let
            // the existing bindings pick them up.
            OwnContext.BiometrySwitchCommand = new Command<bool>(OnBiometrySwitchCommandExecute);
            OwnContext.PersonalConsentCommand = new Command(OnPersonalConsent_Tapped);
            OwnContext.ModifyEmailCommand = new Command(OnModifyEmail_Tapped);
            OwnContext.ModifyPasswordCommand = new Command(OnModifyPassword_Tapped);
            OwnContext.ModifyPinCommand = new Command(OnModifyPin_Tapped);
            OwnContext.NotificationCommand = new Command(OnNotification_Tapped);
            OwnContext.GeolocalizationCommand = new Command(OnGeolocalization_Tapped);
            OwnContext.TermAndConditionCommand = new Command(OnTermAndCond_Tapped);
            OwnContext.PrivacyCommand = new Command(OnPrivacy_Tapped);
            OwnContext.AssistanceCommand = new Command(OnAssistance_Tapped);
        }

        public void Configure(
            PushDelegate actOnChangePasswordTapped,
            PushDelegate actOnChangeEmailTapped,
            PushDelegate actOnChangePinTapped,
            BoolDelegate actOnBiometryActivationStatusChange,
            Action<string> actOnPersonalConsentTapped,
            Action<string> actOnTermsConditionsTapped,
            Action<string> actOnPrivacyTapped,
            Action actOnNotificationPermissionTapped,
            Action actOnGeolocalizationPermissionTapped,
            Action actOnCreditsTapped,
            Action actOnAssistanceTapped,
            Func<Task> actOnSignoutTapped,
            bool biometricActivated)
        {
            ActOnNotificationPermissionTapped = actOnNotificationPermissionTapped;
            ActOnGeolocalizationPermissionTapped = actOnGeolocalizationPermissionTapped;
            ActOnTermsConditionsTapped = actOnTermsConditionsTapped;
            ActOnPrivacyTapped = actOnPrivacyTapped;
            OnChangePasswordTapped = actOnChangePasswordTapped;
            OnChangeEmailTapped = actOnChangeEmailTapped;
            OnChangePinTapped = actOnChangePinTapped;
            // Clearing the callback before writing BiometrySwitchIsToggled means that if the bound
            // switch runs BiometrySwitchCommand on the change, OnBiometrySwitchCommandExecute
            // finds null and the initial state is not reported back; the real callback is set only
            // at the end.
            OnBiometryActivationStatusChange = null;
            ActOnPersonalConsentTapped = actOnPersonalConsentTapped;
            ActOnCreditsTapped = actOnCreditsTapped;
            ActOnSignoutTapped = actOnSignoutTapped;
            ActOnAssistanceTapped = actOnAssistanceTapped;
            OwnContext.BiometrySwitchIsToggled = biometricActivated;
            OnBiometryActivationStatusChange = actOnBiometryActivationStatusChange;
        }

        public void Initialize(BiometricAuthenticationType deviceAuthenticationType, DisplayCustomer customer)
        {
            CustomerInfo.Initialize(customer, true, false);
            SetUpAuthentication(deviceAuthenticationType);
            // Assigned after the header is initialized; through the weaved notification this
            // replaces the placeholder customer in the bindings.
            OwnContext.Customer = customer;
        }

        public void Update(bool isBiometricsActive)
        {
            // This writes the cell directly and does not go through the context.
            // OwnContext.BiometrySwitchIsToggled keeps the value Configure gave it. The switch's
            // Toggled is not reported, as in Configure.
            var actOnBiometryActivationStatusChange = OnBiometryActivationStatusChange;
            OnBiometryActivationStatusChange = null;
            BiometrySwitchCell.IsSwitchOn = isBiometricsActive;
            // Restores the saved delegate, which is itself null if Configure has not run.
            OnBiometryActivationStatusChange = actOnBiometryActivationStatusChange;
        }

        public void SetUpAuthentication(BiometricAuthenticationType deviceAuthenticationType)
        {
            string type = "";
            string icon = "";
            // None hides the section, but the code below still writes an empty label and icon to
            // the cell.
            if (deviceAuthenticationType == BiometricAuthenticationType.None)
            {
                BiometrySection.IsVisible = false;
            }
            else if (deviceAuthenticationType == (BiometricAuthenticationType.Fingerprint | BiometricAuthenticationType.Face))
            {
                type = "Fingerprint" + AndString + "Face ID";
                icon = "icon_face";
            }
            else if (deviceAuthenticationType == BiometricAuthenticationType.Face)
            {
                type = "Face ID";
                icon = "icon_face";
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                type = "Touch ID";
                icon = "icon_touch";
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                type = "Fingerprint";
                icon = "icon_touch";
            }
            BiometrySwitchCell.Label = type;
            BiometrySwitchCell.Icon = icon;
        }

        // Handlers
        void OnBiometrySwitchCommandExecute(bool status)
        {
            // The host may leave this null; switch changes then have no effect outside the page.
            if (OnBiometryActivationStatusChange != null)
            {
                OnBiometryActivationStatusChange(status);
            }
        }

        void OnPersonalConsent_Tapped(object obj)
        {
            if (ActOnPersonalConsentTapped != null)
            {
                // Passes the cell's label as currently shown, so it is the localized text if
                // ApplyLocalization has run.
                ActOnPersonalConsentTapped(PersonalAndConsentCell.Label);
            }
        }

        void OnModifyEmail_Tapped(object obj)
        {
            if (OnChangeEmailTapped != null)
            {
                OnChangeEmailTapped();
            }
        }

        void OnModifyPassword_Tapped(object obj)
        {
            if (OnChangePasswordTapped != null)
            {
                OnChangePasswordTapped();
            }
        }

        void OnModifyPin_Tapped(object obj)
        {
            // Writes a trace line to the console on every tap, before the null check.
            Console.WriteLine("OnModifyPin_Tapped");
            if (OnChangePinTapped != null)
            {
                OnChangePinTapped();
            }
        }

        void OnNotification_Tapped(object obj)
        {
            if (ActOnNotificationPermissionTapped != null)
            {
                ActOnNotificationPermissionTapped();
            }
        }

        void OnGeolocalization_Tapped(object obj)
        {
            if (ActOnGeolocalizationPermissionTapped != null)
            {
                ActOnGeolocalizationPermissionTapped();
            }
        }

        void OnTermAndCond_Tapped(object obj)
        {
            if (ActOnTermsConditionsTapped != null)
            {
                // Like the consent handler, this forwards the cell's current localized label.
                ActOnTermsConditionsTapped(TermAndConditionCell.Label);
            }
        }

        void OnAssistance_Tapped(object obj)
        {
            if (ActOnAssistanceTapped != null)
            {
                ActOnAssistanceTapped();
            }
        }

        void OnPrivacy_Tapped(object obj)
        {
            if (ActOnPrivacyTapped != null)
            {
                // Forwards the privacy cell's current localized label.
                ActOnPrivacyTapped(PrivacyCell.Label);
            }
        }

        /// <summary>
        /// Hooked up as an event handler instead of a Context command; it is async void because
        /// event handlers return void, and it awaits the host's sign-out task.
        /// </summary>
        async void LogOut_Tapped(object sender, EventArgs e)
        {
            if (ActOnSignoutTapped != null)
            {
                await ActOnSignoutTapped();
            }
        }

        /// <summary>
        /// Also an event handler rather than a command; it runs the credits delegate only if one
        /// was configured.
        /// </summary>
        void Credits_Tapped(object sender, EventArgs e)
        {
            if (ActOnCreditsTapped != null)
            {
                ActOnCreditsTapped();
            }
        }
    }
}
