/*
 * Shapes of the Google Places autocomplete and place details answers, with snake_case property
 * names that mirror the service's own fields; they hold data only.
 */
using System.Collections.Generic;

namespace Veltalix.Forms.Dto
{
    /// <summary>
    /// The place autocomplete answer.
    /// </summary>
    public class DtoGooglePlacesResult
    {
        public List<DtoPrediction> predictions { get; set; }
    }

    public class DtoPrediction
    {
        public string description { get; set; }

        public string place_id { get; set; }

        /// <summary>
        /// Nullable so a prediction without a distance keeps null instead of reading as 0 meters.
        /// </summary>
        public int? distance_meters { get; set; }

        public List<DtoTerm> terms { get; set; }

        public DtoStructuredFormatting structured_formatting { get; set; }
    }

    public class DtoTerm
    {
        public string value { get; set; }
    }

    public class DtoStructuredFormatting
    {
        public string main_text { get; set; }

        public string secondary_text { get; set; }
    }

    /// <summary>
    /// The place details answer.
    /// </summary>
    public class DtoGooglePlaceDetailResult
    {
        public DtoPlaceDetail result { get; set; }
    }

    public class DtoPlaceDetail
    {
        public string place_id { get; set; }

        public string name { get; set; }

        /// <summary>
        /// Only long_name of each address part is kept.
        /// </summary>
        public List<DtoAddressComponent> address_components { get; set; }

        public DtoGeometry geometry { get; set; }
    }

    public class DtoAddressComponent
    {
        public string long_name { get; set; }
    }

    public class DtoGeometry
    {
        public DtoLocation location { get; set; }
    }

    public class DtoLocation
    {
        /// <summary>
        /// Plain doubles, so a location missing these fields reads as latitude and longitude 0.
        /// </summary>
        public double lat { get; set; }

        public double lng { get; set; }
    }
}
