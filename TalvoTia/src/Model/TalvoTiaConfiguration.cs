using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using Newtonsoft.Json;
using TalvoTia.Store;

namespace TalvoTia.Model
{
    /// <summary>
    /// Deserialized by Json.NET through the constructor, so every property must have a matching
    /// constructor parameter.
    /// </summary>
    public readonly struct TalvoTiaConfiguration : Configuration, MapConfiguration
    {
        public string TwoLetterIsoFallbackLanguageName { get; }

        // Initial rectangle bounds of the map
        public double InitialMapBoundSWLatitude { get; }
        public double InitialMapBoundSWLongitude { get; }
        /// <summary>
        /// The second bound corner is named NW, not NE; it is stored exactly as read, so check
        /// which corner the map code expects.
        /// </summary>
        public double InitialMapBoundNWLatitude { get; }
        public double InitialMapBoundNWLongitude { get; }

        public double DefaultMapCenterLatitude { get; }
        public double DefaultMapCenterLongitude { get; }

        // We want the user to see enough area and be able to edit the search center for it
        public double InitialMapZoomLevel { get; }

        // Radius of a circle enclosing the Retailers that are displayed on the map after searching in the area where the map is centered
        public double MapSearchRadiusKm { get; }

        // Maximum number of retailers we receive from the api in a search
        public int MaxNumberOfRetailers { get; }

        // When the user moves the center of the map in a direction and distance from the current center greater or equal than this value a search in the new center will be triggered
        public double SearchInThisAreaTriggerKm { get; }

        // Minimum amount of time an autocomplete will be supressed before fetching an update when the query is updated many times in quick succession.
        public int AutocompleteDebounceIntervalMs { get; }

        // URLs
        public string PersonalPrivacyUrl { get; }
        public string TermsConditionsUrl { get; }
        public string PrivacyInfoUrl { get; }
        public string GiftCardsHPUrl { get; }

        // Password Regex
        public string PasswordRegex { get; }

        /// <summary>
        /// Stored as read; a zero or negative value is not rejected here.
        /// </summary>
        public int ExpiredAccountsGracePeriodDays { get; }

        public string OnboardingUrl { get; }

        /// <summary>
        /// Lists all allowed values for the application's resources. Add values using ISO 639-1 format.
        /// </summary>
        public string[] AllowedLocales { get; }

        // If current version's profile or utilizer last sync date is older than this value (in ms), we will try to fetch a new value from the server
        public int MappSyncDelayMs { get; }

        // Assistance dialog and form url
        public string AssistancePhoneNumber { get; }
        public string AssistanceEmail { get; }
        public string AssistanceFormUrl { get; }

        /// <summary>
        /// Json.NET matches these parameter names to JSON keys case-insensitively; renaming a
        /// parameter silently leaves that value at its default.
        /// </summary>
        [JsonConstructor]
        public TalvoTiaConfiguration(string twoLetterIsoFallbackLanguageName, double initialMapBoundSWLatitude, double initialMapBoundSWLongitude, double initialMapBoundNWLatitude, double initialMapBoundNWLongitude, double defaultMapCenterLatitude, double defaultMapCenterLongitude, double initialMapZoomLevel, double mapSearchRadiusKm, int maxNumberOfRetailers, double searchInThisAreaTriggerKm, int autocompleteDebounceIntervalMs, string personalPrivacyUrl, string giftCardsHPUrl, string passwordRegex, string termsConditionsUrl, string privacyInfoUrl, int expiredAccountsGracePeriodDays, string onboardingUrl, string[] allowedLocales, int mappSyncDelayMs, string assistancePhoneNumber, string assistanceEmail, string assistanceFormUrl)
        {
            this.TwoLetterIsoFallbackLanguageName = twoLetterIsoFallbackLanguageName;
            this.InitialMapBoundSWLatitude = initialMapBoundSWLatitude;
            this.InitialMapBoundSWLongitude = initialMapBoundSWLongitude;
            this.InitialMapBoundNWLatitude = initialMapBoundNWLatitude;
            this.InitialMapBoundNWLongitude = initialMapBoundNWLongitude;
            this.DefaultMapCenterLatitude = defaultMapCenterLatitude;
            this.DefaultMapCenterLongitude = defaultMapCenterLongitude;
            this.InitialMapZoomLevel = initialMapZoomLevel;
            this.MapSearchRadiusKm = mapSearchRadiusKm;
            this.MaxNumberOfRetailers = maxNumberOfRetailers;
            this.SearchInThisAreaTriggerKm = searchInThisAreaTriggerKm;
            this.AutocompleteDebounceIntervalMs = autocompleteDebounceIntervalMs;
            this.PersonalPrivacyUrl = personalPrivacyUrl;
            this.TermsConditionsUrl = termsConditionsUrl;
            this.PrivacyInfoUrl = privacyInfoUrl;
			this.GiftCardsHPUrl = giftCardsHPUrl;
            this.PasswordRegex = passwordRegex;
            this.ExpiredAccountsGracePeriodDays = expiredAccountsGracePeriodDays;
            this.OnboardingUrl = onboardingUrl;
            // The array is shared, not copied, so changing its contents also changes every copy of
            // this struct.
            this.AllowedLocales = allowedLocales;
            this.MappSyncDelayMs = mappSyncDelayMs;
            this.AssistancePhoneNumber = assistancePhoneNumber;
            this.AssistanceEmail = assistanceEmail;
            this.AssistanceFormUrl = assistanceFormUrl;
        }

        /// <summary>
        /// Copies every field except the three assistance values; a new constructor parameter must
        /// be added here too or this call stops compiling.
        /// </summary>
        public TalvoTiaConfiguration WithAssistance(string assistancePhoneNumber, string assistanceEmail, string assistanceFormUrl)
                    => new TalvoTiaConfiguration(TwoLetterIsoFallbackLanguageName, InitialMapBoundSWLatitude, InitialMapBoundSWLongitude, InitialMapBoundNWLatitude, InitialMapBoundNWLongitude, DefaultMapCenterLatitude, DefaultMapCenterLongitude, InitialMapZoomLevel, MapSearchRadiusKm, MaxNumberOfRetailers, SearchInThisAreaTriggerKm, AutocompleteDebounceIntervalMs, PersonalPrivacyUrl, GiftCardsHPUrl, PasswordRegex, TermsConditionsUrl, PrivacyInfoUrl, ExpiredAccountsGracePeriodDays, OnboardingUrl, AllowedLocales, MappSyncDelayMs, assistancePhoneNumber, assistanceEmail, assistanceFormUrl);
    }
}
