/*
 * Shows a prompt asking the user whether to turn on biometric sign-in, with the sensor name, icon,
 * description and button label chosen from the device's biometric type. Configure must run first,
 * so the buttons have a callback to report to. Initialize stores the type and fills the view.
 * ApplyLocalization caches translated strings in fields and redraws if a type is already known. A
 * choice by any of the three controls locks the page through IsActing until OnPresent clears it.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using NGettext;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AskBiometricsPage : ContentPage, AutoConnectPresenter, Presenter, LocalizableElement
    {
        /// <summary>
        /// Callback set by Configure. The enable button passes (true, false), maybe-later passes
        /// (false, false) and do-not-ask-again passes (false, true). If it is null, a tap still
        /// locks the page but reports nothing.
        /// </summary>
        Func<bool, bool, Task> ActOnBiometryChoice
        {
            get { return _actOnBiometryChoice; }
            set
            {
                if (Equals(ActOnBiometryChoice, value)) return;
                _actOnBiometryChoice = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Nullable so that ApplyLocalization can tell whether Initialize has run. Update reads
        /// .Value, which throws while this is null, so it must be assigned before Update is called.
        /// </summary>
        BiometricAuthenticationType? DeviceAuthenticationType
        {
            get { return _deviceAuthenticationType; }
            set
            {
                if (Equals(DeviceAuthenticationType, value)) return;
                _deviceAuthenticationType = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Re-entry guard shared by the three choice handlers. The first tap sets it, and only
        /// OnPresent clears it, so later taps do nothing until the page is presented again.
        /// </summary>
        bool IsActing
        {
            get { return _isActing; }
            set
            {
                if (IsActing == value) return;
                _isActing = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The translated strings are cached in fields because Update copies them into the controls
        /// instead of asking the catalog. They stay null until ApplyLocalization runs.
        /// </summary>
        string FaceIdSensorDescription
        {
            get { return _faceIdSensorDescription; }
            set
            {
                if (_faceIdSensorDescription == value) return;
                _faceIdSensorDescription = value;
                OnPropertyChanged();
            }
        }
        string TouchIdSensorDescription
        {
            get { return _touchIdSensorDescription; }
            set
            {
                if (_touchIdSensorDescription == value) return;
                _touchIdSensorDescription = value;
                OnPropertyChanged();
            }
        }
        string FaceIdAndFingerPrintSensorDescription
        {
            get { return _faceIdAndFingerPrintSensorDescription; }
            set
            {
                if (_faceIdAndFingerPrintSensorDescription == value) return;
                _faceIdAndFingerPrintSensorDescription = value;
                OnPropertyChanged();
            }
        }
        string EnableButtonSuffix
        {
            get { return _enableButtonSuffix; }
            set
            {
                if (_enableButtonSuffix == value) return;
                _enableButtonSuffix = value;
                OnPropertyChanged();
            }
        }
        string OrString
        {
            get { return _orString; }
            set
            {
                if (_orString == value) return;
                _orString = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// These return whatever text the controls hold now, so the values change after
        /// ApplyLocalization or Update.
        /// </summary>
        public string EnableButtonText => EnableButton.ButtonText;
        public string MaybeLaterText => MaybeLater.ButtonText;
        public string DoNotAskAgainText => DoNotAskAgain.Text;

        public AbsoluteLayout AutoLayout => XAutoLayout;

        public void ApplyLocalization(ICatalog catalog)
        {
            // Same naming rule as the fallback in Update: iOS calls the fingerprint sensor Touch
            // ID, other platforms call it Fingerprint.
            string biometryName = DeviceInfo.Platform == DevicePlatform.iOS ? "Touch ID" : "Fingerprint";
            FaceIdSensorDescription = catalog.GetString("Veltalix utilizza il {0} per permetterti di accedere più facilmente all’app", "Face ID");
            TouchIdSensorDescription = catalog.GetString("Veltalix utilizza il {0} per permetterti di accedere più facilmente all’app", biometryName);
            FaceIdAndFingerPrintSensorDescription = catalog.GetString("Veltalix utilizza il Face ID oppur e il Fingerprint per permetterti di accedere più facilmente all’app");
            EnableButtonSuffix = catalog.GetString("Abilita");
            OrString = catalog.GetString("oppure");

            DoNotAskAgain.Text = catalog.GetString("Non chiedermelo più");
            MaybeLater.ButtonText = catalog.GetString("Magari più tardi").ToUpper();
            // Before Initialize the type is null and Update would throw, so the redraw is skipped.
            // Initialize later draws with whatever strings are loaded by then.
            if(DeviceAuthenticationType != null)
            {
                Update((BiometricAuthenticationType)DeviceAuthenticationType);
            }
            CustomerInfo.ApplyLocalization(catalog);
        }

        /// <summary>
        /// Call this before the page can be used; without it the custom buttons have no click
        /// handlers.
        /// </summary>
        public void Configure(Func<bool, bool, Task> actOnBiometryChoice)
        {
            ActOnBiometryChoice = actOnBiometryChoice;
            EnableButton.Configure(HandleEnableButtonClicked, false);
            MaybeLater.Configure(HandleMaybeLaterClicked, false);
        }

        /// <summary>
        /// The property is stored before Update runs because Update reads the property for the
        /// sensor name while switching on the parameter.
        /// </summary>
        public void Initialize(DisplayCustomer displayCustomer, BiometricAuthenticationType deviceAuthenticationType)
        {
            DeviceAuthenticationType = deviceAuthenticationType;
            Update(deviceAuthenticationType);
            Update(displayCustomer);
        }

        public void Update(BiometricAuthenticationType deviceAuthenticationType)
        {
            string biometryName;
            // The flags are compared for exact equality, so the combined branch matches only when
            // both bits are set and no others. Example: with OrString "oppure" and suffix
            // "Abilita", Fingerprint|Face gives the name "Face ID oppure Fingerprint" and the
            // button text "ABILITA FACE ID OPPURE FINGERPRINT".
            if(DeviceAuthenticationType.Value == (BiometricAuthenticationType.Fingerprint | BiometricAuthenticationType.Face))
            {
                biometryName = "Face ID " + OrString + " Fingerprint";
            }
            else if(DeviceAuthenticationType.Value == BiometricAuthenticationType.Face)
            {
                biometryName = "Face ID";
            }
            else if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                biometryName = "Touch ID";
            }
            else
            {
                biometryName = "Fingerprint";
            }
            SensorType.Text = biometryName;

            // Each known type sets the icon, the description and a label made of the suffix and
            // the name. If the suffix is still null, the label becomes " FACE ID", with a leading
            // space. Any other value falls to default, whose label is only the suffix, or empty if
            // there is none.
            switch(deviceAuthenticationType)
            {
                case BiometricAuthenticationType.Fingerprint | BiometricAuthenticationType.Face:
                    SensorIcon.IsVisible = true;
                    SensorIcon.Source = ImageSource.FromFile("biometricChoiceBigIconB");
                    SensorDescription.Text = FaceIdAndFingerPrintSensorDescription;
                    EnableButton.ButtonText = (EnableButtonSuffix + " " + biometryName).ToUpper();
                    break;
                case BiometricAuthenticationType.Face:
                    SensorIcon.IsVisible = true;
                    SensorIcon.Source = ImageSource.FromFile("biometricFaceIdBigIconB");
                    SensorDescription.Text = FaceIdSensorDescription;
                    EnableButton.ButtonText = (EnableButtonSuffix + " " + biometryName).ToUpper();
                    break;
                case BiometricAuthenticationType.Fingerprint:
                    SensorIcon.IsVisible = true;
                    SensorIcon.Source = ImageSource.FromFile("biometricFingerprintBigIconB");
                    SensorDescription.Text = TouchIdSensorDescription;
                    EnableButton.ButtonText = (EnableButtonSuffix + " " + biometryName).ToUpper();
                    break;
                default:
                    SensorDescription.Text = String.Empty;
                    EnableButton.ButtonText = !string.IsNullOrEmpty(EnableButtonSuffix) ? EnableButtonSuffix.ToUpper() : string.Empty;
                    SensorIcon.Source = ImageSource.FromFile("biometricFingerprintBigIconB");
                    SensorDescription.Text = FaceIdSensorDescription;
                    break;
            }
        }

        /// <summary>
        /// A null customer leaves the customer panel as it was.
        /// </summary>
        public void Update(DisplayCustomer customer)
        {
            if(customer != null)
            {
                CustomerInfo.Initialize(customer, true, false);
            }
        }

        /// <summary>
        /// This shows the loading state on this button only and locks the page before awaiting the
        /// callback. Neither is undone after the await; OnPresent resets both.
        /// </summary>
        async Task HandleEnableButtonClicked()
        {
            if(IsActing) { return; }
            EnableButton.SetLoading( true);
            IsActing = true;
            if(ActOnBiometryChoice != null)
            {
                await ActOnBiometryChoice(true, false);
            }
        }

        async Task HandleMaybeLaterClicked()
        {
            if(IsActing) { return; }
            MaybeLater.SetLoading(true);
            IsActing = true;
            if(ActOnBiometryChoice != null)
            {
                await ActOnBiometryChoice(false, false);
            }
        }
        
        /// <summary>
        /// Uses the event-handler signature, so an exception from the callback is raised on the
        /// synchronization context instead of through a returned Task. No loading indicator is
        /// shown here.
        /// </summary>
        async void HandleNeverAgain(object sender, EventArgs e)
        {
            if(IsActing) { return; }
            IsActing = true;
            if(ActOnBiometryChoice != null)
            {
                await ActOnBiometryChoice(false, true);
            }
        }

        /// <summary>
        /// Clears the lock and both loading states, so returning to the page makes every choice
        /// usable again.
        /// </summary>
        public void OnPresent()
        {
            IsActing = false;
            EnableButton.SetLoading(false);
            MaybeLater.SetLoading(false);
        }

        Func<bool, bool, Task> _actOnBiometryChoice;
        BiometricAuthenticationType? _deviceAuthenticationType;
        bool _isActing;
        string _faceIdSensorDescription;
        string _touchIdSensorDescription;
        string _faceIdAndFingerPrintSensorDescription;
        string _enableButtonSuffix;
        string _orString;
        /// <summary>
        /// InitializeComponent creates the named controls that every other member uses, so it has
        /// to run before any of them.
        /// </summary>
        public AskBiometricsPage()
        {
            InitializeComponent();

        }
    }
}
