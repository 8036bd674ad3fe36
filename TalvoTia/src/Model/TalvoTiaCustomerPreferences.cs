/*
 * Immutable per-customer preferences covering location, biometrics, push, tracking, the navigation
 * tip and the selected account. Each With* method builds a full copy through the eight-argument
 * constructor. It replaces only its own fields and carries the rest over, so callers must keep the
 * returned value. The nullable flags keep null apart from false, so the Default state differs from
 * an explicit answer. IsDefault compares against the zero-initialized struct.
 */
using Veltalix.Model.Core;

namespace TalvoTia.Model
{
    public readonly struct TalvoTiaCustomerPreferences : CustomerPreferences, LocationPreferences, BiometricsPreferences, PushPreferences, TrackingPreferences
    {
        public bool? DidDenyLocation { get; }
        public bool DidShowLocationPermissionPopup { get; }
        public bool? ShouldUseBiometricLogin { get; }
        public bool? DeniesUseOfBiometricLogin { get; }

        public bool? DidDenyPush { get; }
        public bool? DidDenyTracking { get; }
        public bool WasNavigationTipPresented { get; }

        /// <summary>
        /// Null in Default; it is set only through WithCurrentAccountId, which leaves every
        /// preference flag as it was.
        /// </summary>
        public string CurrentAccountId { get; }

        /// <summary>
        /// Default equals default(TalvoTiaCustomerPreferences), so IsDefault is also true for the
        /// Default instance, not only for values that were never set.
        /// </summary>
        public static TalvoTiaCustomerPreferences Default => new TalvoTiaCustomerPreferences(
            didDenyLocation: null,
            didShowLocationPermissionPopup: false,
            shouldUseBiometricLogin: null,
            deniesUseOfBiometricLogin: null,
            didDenyPush: null,
            didDenyTracking: null,
            wasNavigationTipPresented: false,
            currentAccountId: null
        );

        public TalvoTiaCustomerPreferences(
            bool? didDenyLocation,
            bool didShowLocationPermissionPopup,
            bool? shouldUseBiometricLogin,
            bool? deniesUseOfBiometricLogin,
            bool? didDenyPush,
            bool? didDenyTracking,
            bool wasNavigationTipPresented,
            string currentAccountId
        )
        {
            DidDenyLocation = didDenyLocation;
            DidShowLocationPermissionPopup = didShowLocationPermissionPopup;
            ShouldUseBiometricLogin = shouldUseBiometricLogin;
            DeniesUseOfBiometricLogin = deniesUseOfBiometricLogin;
            DidDenyPush = didDenyPush;
            DidDenyTracking = didDenyTracking;
            WasNavigationTipPresented = wasNavigationTipPresented;
            CurrentAccountId = currentAccountId;
        }

        /// <summary>
        /// Accepts any BiometricsPreferences implementation, this type included, and copies only
        /// ShouldUseBiometricLogin and DeniesUseOfBiometricLogin from it; any location, push or
        /// other values it has are ignored.
        /// </summary>
        public TalvoTiaCustomerPreferences WithBiometricsPreferences(BiometricsPreferences preferences) =>
            new TalvoTiaCustomerPreferences(DidDenyLocation, DidShowLocationPermissionPopup, preferences.ShouldUseBiometricLogin, preferences.DeniesUseOfBiometricLogin, DidDenyPush, DidDenyTracking, WasNavigationTipPresented, CurrentAccountId);

		/// <summary>
		/// Both location fields are always replaced together, so a caller changing only one must
		/// pass the current value of the other.
		/// </summary>
		public TalvoTiaCustomerPreferences WithLocationPreferences(bool? didDenyLocation, bool didShowLocationPermissionPopup) =>
			new TalvoTiaCustomerPreferences(didDenyLocation, didShowLocationPermissionPopup, ShouldUseBiometricLogin, DeniesUseOfBiometricLogin, DidDenyPush, DidDenyTracking, WasNavigationTipPresented, CurrentAccountId);

        /// <summary>
        /// Replaces only the navigation-tip flag; passing false restores the Default value for it.
        /// </summary>
        public TalvoTiaCustomerPreferences WithNavigationTips(bool wasNavigationTipPresented) =>
            new TalvoTiaCustomerPreferences(DidDenyLocation, DidShowLocationPermissionPopup, ShouldUseBiometricLogin, DeniesUseOfBiometricLogin, DidDenyPush, DidDenyTracking, wasNavigationTipPresented, CurrentAccountId);

        /// <summary>
        /// Replaces only DidDenyPush; passing null puts that one field back to its Default value.
        /// </summary>
        public TalvoTiaCustomerPreferences WithPushPreferences(bool? didDenyPush) =>
            new TalvoTiaCustomerPreferences(DidDenyLocation, DidShowLocationPermissionPopup, ShouldUseBiometricLogin, DeniesUseOfBiometricLogin, didDenyPush, DidDenyTracking, WasNavigationTipPresented, CurrentAccountId);

        /// <summary>
        /// Replaces only DidDenyTracking; passing null puts that one field back to its Default
        /// value.
        /// </summary>
        public TalvoTiaCustomerPreferences WithTrackingPreferences(bool? didDenyTracking) =>
			new TalvoTiaCustomerPreferences(DidDenyLocation, DidShowLocationPermissionPopup, ShouldUseBiometricLogin, DeniesUseOfBiometricLogin, DidDenyPush, didDenyTracking, WasNavigationTipPresented, CurrentAccountId);

        public TalvoTiaCustomerPreferences WithCurrentAccountId (string currentAccountId) =>
            new TalvoTiaCustomerPreferences(DidDenyLocation, DidShowLocationPermissionPopup, ShouldUseBiometricLogin, DeniesUseOfBiometricLogin, DidDenyPush, DidDenyTracking, WasNavigationTipPresented, currentAccountId);

        /// <summary>
        /// ValueType.Equals compares every field, so any set value makes this false. For example,
        /// WithPushPreferences(true) on Default yields DidDenyPush true and IsDefault false.
        /// Calling WithPushPreferences(null) afterwards makes it true again.
        /// </summary>
        public bool IsDefault() => Equals(default(TalvoTiaCustomerPreferences));
    }
}
