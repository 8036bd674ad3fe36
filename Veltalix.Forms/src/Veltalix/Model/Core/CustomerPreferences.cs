/*
 * Read-only preference flags, one small interface per concern; a nullable bool keeps "not yet
 * answered" apart from yes and no.
 */
namespace Veltalix.Model.Core
{
    /// <summary>
    /// Joins location and push preferences; the preferences provider stores this combined type.
    /// </summary>
    public interface CustomerPreferences : LocationPreferences, PushPreferences
    {
    }

    public interface LocationPreferences
    {
        /// <summary>
        /// Null while the customer has not answered.
        /// </summary>
        bool? DidDenyLocation { get; }

        bool DidShowLocationPermissionPopup { get; }
    }

    public interface PushPreferences
    {
        bool? DidDenyPush { get; }
    }

    /// <summary>
    /// Not part of CustomerPreferences; the preferences provider reads it on its own, per customer
    /// id.
    /// </summary>
    public interface BiometricsPreferences
    {
        bool? ShouldUseBiometricLogin { get; }

        bool? DeniesUseOfBiometricLogin { get; }
    }

    public interface TrackingPreferences
    {
        bool? DidDenyTracking { get; }
    }

    public interface TamperingPreferences
    {
        bool? DidShowTamperingPopup { get; }
    }
}
