/*
 * Runs a sign-in page that shows a biometric prompt image chosen by the biometric type, shows
 * customer details through the CustomerInfo control, and passes taps on the PIN option to a
 * callback from the caller. Callers supply that callback through Configure, and the type and
 * customer through Initialize. Later Update calls swap the image, while ApplyLocalization rebuilds
 * the upper-cased texts from a catalog and reapplies the stored type. Each private property raises
 * a change notification only when its value really changes.
 */
using Veltalix.Forms.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.ViewModel;
using NGettext;
using System;
using VueSharp;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
	public partial class BiometricsSigninPage : ContentPage, AutoConnectPresenter
	{
		/// <summary>
		/// Backing fields for the notifying properties below; the page reads them only through
		/// those properties.
		/// </summary>
		private Action actOnPinSigninTapped;
		private string touchIdCta;
		private string faceIdCta;
		private string touchIdInstructions;
		private string faceIdIdInstructions;
		private BiometricAuthenticationType biometricAuthenticationType;

		private Action ActOnPinSigninTapped
		{
			get => actOnPinSigninTapped;
			set
			{
				// Delegate equality compares target and method, so assigning the same handler
				// again raises no notification.
				if (Equals(actOnPinSigninTapped, value)) return;
				actOnPinSigninTapped = value;
				OnPropertyChanged(nameof(ActOnPinSigninTapped));
			}
		}

		private string TouchIdCta
		{
			get => touchIdCta;
			set
			{
				// Ordinal comparison treats strings as equal only when their characters match
				// exactly, regardless of culture.
				if (string.Equals(touchIdCta, value, StringComparison.Ordinal)) return;
				touchIdCta = value;
				OnPropertyChanged(nameof(TouchIdCta));
			}
		}

		private string FaceIdCta
		{
			get => faceIdCta;
			set
			{
				if (string.Equals(faceIdCta, value, StringComparison.Ordinal)) return;
				faceIdCta = value;
				OnPropertyChanged(nameof(FaceIdCta));
			}
		}

		private string TouchIdInstructions
		{
			get => touchIdInstructions;
			set
			{
				if (string.Equals(touchIdInstructions, value, StringComparison.Ordinal)) return;
				touchIdInstructions = value;
				OnPropertyChanged(nameof(TouchIdInstructions));
			}
		}

		private string FaceIdIdInstructions
		{
			get => faceIdIdInstructions;
			set
			{
				if (string.Equals(faceIdIdInstructions, value, StringComparison.Ordinal)) return;
				faceIdIdInstructions = value;
				OnPropertyChanged(nameof(FaceIdIdInstructions));
			}
		}

		private BiometricAuthenticationType BiometricAuthenticationType
		{
			get => biometricAuthenticationType;
			set
			{
				if (biometricAuthenticationType == value) return;
				biometricAuthenticationType = value;
				OnPropertyChanged(nameof(BiometricAuthenticationType));
			}
		}

		/// <summary>
		/// Exposes the layout named in the XAML as the AutoConnectPresenter layout.
		/// </summary>
		public AbsoluteLayout AutoLayout => XAutoLayout;

		public BiometricsSigninPage()
		{
			InitializeComponent();
		}

		public void ApplyLocalization(ICatalog catalog)
		{
			FaceIdCta = catalog.GetString("Accedi con Face ID").ToUpper();
			TouchIdCta = catalog.GetString("Accedi con l'impronta").ToUpper();
			TouchIdInstructions = catalog.GetString("Posiziona il dito sul sensore del tuo dispositivo per registrare la tua identità.").ToUpper();
			// Face ID gets no instruction text; it is set to an empty string, not left null.
			FaceIdIdInstructions = string.Empty;

			// Replaying the stored type keeps the image in step after relocalization; before any
			// Initialize or Update call, this is the enum's default value.
			Update(BiometricAuthenticationType);
			CustomerInfo.ApplyLocalization(catalog);
		}

		public void Configure(Action actOnPinSigninTapped)
		{
			ActOnPinSigninTapped = actOnPinSigninTapped;
		}

		public void Initialize(BiometricAuthenticationType authenticationType, DisplayCustomer customer)
		{
			CustomerInfo.Initialize(customer, true, true);

			Update(authenticationType);
		}

		public void Update(BiometricAuthenticationType authenticationType)
		{
			// The type is stored first so that ApplyLocalization can replay it later.
			BiometricAuthenticationType = authenticationType;

			switch (authenticationType)
			{
				case BiometricAuthenticationType.Fingerprint:
					BiometricsSignin.Source = ImageSource.FromFile("icon_login_fingerprint");
					BiometricsSignin.IsVisible = true;
					break;
				case BiometricAuthenticationType.Face:
					BiometricsSignin.Source = ImageSource.FromFile("icon_login_faceid");
					BiometricsSignin.IsVisible = true;
					break;
				case BiometricAuthenticationType.None:
					BiometricsSignin.IsVisible = false;
					break;
				// A combined value of Fingerprint and Face picks the multiple-biometrics icon; any
				// other combination matches no case and leaves the image and its visibility
				// unchanged.
				case BiometricAuthenticationType.Fingerprint | BiometricAuthenticationType.Face:
					BiometricsSignin.Source = ImageSource.FromFile("icon_login_multiple_biometrics");
					BiometricsSignin.IsVisible = true;
					break;
			}
		}

		private void HandlePinAccessTapped(object sender, EventArgs e)
		{
			// When Configure was never called, or was given null, a tap on the PIN option does
			// nothing.
			ActOnPinSigninTapped?.Invoke();
		}

		private void HandleBiometricsSigninTapped(object sender, EventArgs e) {}
	}
}
