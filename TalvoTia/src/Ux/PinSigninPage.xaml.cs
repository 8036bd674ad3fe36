/*
 * Code-behind for a PIN sign-in page. It shows a keypad, a PIN display, a call-to-action button,
 * customer details and an optional biometric sign-in icon. Callers call Configure to supply tap
 * callbacks, and call Initialize and Update to push the customer, the biometric type and the typed
 * PIN into the page. The stored biometric type lets ApplyLocalization redraw the icon later. The
 * tap handlers only forward to the stored callbacks.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using NGettext;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DisplayControl = Veltalix.Forms.Controls.PinKeypadDisplay;
using KeypadControl = Veltalix.Forms.Controls.PinKeypad;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinSigninPage : ContentPage, AutoConnectPresenter, Presenter, LocalizableElement, OverlayHost
    {
        private Action actOnBiometricsSigninTapped;
        private Action actOnPinForgottenTapped;
        private Action actOnSigninTapped;
        private BiometricAuthenticationType biometricAuthenticationType;

        /// <summary>
        /// Exposes the XAML-named controls so code outside the page can reach the keypad, display
        /// and button directly.
        /// </summary>
        public KeypadControl Keypad => PinKeypad;
        public DisplayControl Display => PinDisplay;
        public Veltalix.Forms.Controls.VeltalixKeypadCta Cta => PinCTAButton;

        public PinSigninPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overlays are added to the root layout, so they sit above all other page content.
        /// </summary>
        public AbsoluteLayout OverlayContainer => Root;
        public AbsoluteLayout AutoLayout => XAutoLayout;

        private Action ActOnBiometricsSigninTapped
        {
            get => actOnBiometricsSigninTapped;
            set
            {
                // Delegate Equals compares target and method, so assigning the same callback again
                // raises no change notification.
                if (Equals(actOnBiometricsSigninTapped, value)) return;
                actOnBiometricsSigninTapped = value;
                OnPropertyChanged();
            }
        }

        private Action ActOnPinForgottenTapped
        {
            get => actOnPinForgottenTapped;
            set
            {
                if (Equals(actOnPinForgottenTapped, value)) return;
                actOnPinForgottenTapped = value;
                OnPropertyChanged();
            }
        }

        private Action ActOnSigninTapped
        {
            get => actOnSigninTapped;
            set
            {
                if (Equals(actOnSigninTapped, value)) return;
                actOnSigninTapped = value;
                OnPropertyChanged();
            }
        }

        private BiometricAuthenticationType BiometricAuthenticationType
        {
            get => biometricAuthenticationType;
            set
            {
                // Notification is raised only when the type actually changes.
                if (biometricAuthenticationType == value) return;
                biometricAuthenticationType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sets the texts from the catalog keys and upper-cases the button text after translation.
        /// </summary>
        public void ApplyLocalization(ICatalog catalog)
        {
            PinCTAButton.ButtonText = catalog.GetString("Accedi").ToUpper();
            SetPin.Text = catalog.GetString("Inserisci PIN");
            PinForgotten.Text = catalog.GetString("PIN dimenticato?");

            // Reapplies the icon and visibility from the stored type, so the biometric button
            // keeps its state when the language changes.
            Update(BiometricAuthenticationType);
            CustomerInfo.ApplyLocalization(catalog);
        }

        public void Initialize(BiometricAuthenticationType authenticationType, DisplayCustomer customer)
        {
            // The two true flags are passed through to CustomerInfo.Initialize as they stand.
            CustomerInfo.Initialize(customer, true, true);
            Update(authenticationType);
        }

        public void Update(string pin)
        {
            // The page keeps no copy of the PIN, so the display control holds the only shown
            // state.
            PinDisplay.Update(pin);
        }

        public void Update(BiometricAuthenticationType authenticationType)
        {
            // Stored so that ApplyLocalization can later reapply the same icon.
            BiometricAuthenticationType = authenticationType;

            switch (authenticationType)
            {
                // When both flags are set, the face icon is shown. Any value that matches no case
                // leaves the icon source and visibility as they were.
                case BiometricAuthenticationType.Fingerprint | BiometricAuthenticationType.Face:
                    BiometricsSignin.Source = ImageSource.FromFile("icon_login_faceid");
                    BiometricsSignin.IsVisible = true;
                    break;
                case BiometricAuthenticationType.None:
                    BiometricsSignin.IsVisible = false;
                    break;
                case BiometricAuthenticationType.Face:
                    BiometricsSignin.Source = ImageSource.FromFile("icon_login_faceid");
                    BiometricsSignin.IsVisible = true;
                    break;
                case BiometricAuthenticationType.Fingerprint:
                    BiometricsSignin.Source = ImageSource.FromFile("icon_login_fingerprint");
                    BiometricsSignin.IsVisible = true;
                    break;
            }
        }

        public void Configure(
            Action actOnBiometricsSigninTapped,
            Action actOnPinForgottenTapped,
            Func<Task> actOnChangeUser)
        {
            // The change-user callback goes to the customer info control and is not stored on the
            // page.
            CustomerInfo.Configure(actOnChangeUser);
            ActOnBiometricsSigninTapped = actOnBiometricsSigninTapped;
            ActOnPinForgottenTapped = actOnPinForgottenTapped;
        }

        private void HandleBiometricsSigninTapped(object sender, EventArgs e)
        {
            // Taps before Configure, or after a null callback was passed, do nothing.
            if (ActOnBiometricsSigninTapped != null) ActOnBiometricsSigninTapped();
        }

        private void HandlePinForgottenTapped(object sender, EventArgs e)
        {
            if (ActOnPinForgottenTapped != null) ActOnPinForgottenTapped();
        }
    }
}
