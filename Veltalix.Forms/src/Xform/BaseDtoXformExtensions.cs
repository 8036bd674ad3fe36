/*
 * Converts transport objects from place-search, place-detail, consent and banner responses into
 * the app's model types, and consents back again. Each method reads only the fields it needs and
 * builds a new object without keeping state, so the methods can be called in any order. Search
 * results go through ToPlaces, which maps each prediction with ToPlace. A detail lookup has its
 * own ToPlace overload that also supplies coordinates. The other collection helpers use Select, so
 * they convert lazily each time their result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Model;

namespace Veltalix.Forms.Xform
{
    public static class BaseDtoXformExtensions
    {
        public static IEnumerable<Place> ToPlaces(this DtoGooglePlacesResult dtos)
        {
            var places = new List<Place>();
            // The list is filled immediately and keeps the predictions in their original order.
            foreach (var prediction in dtos.predictions)
            {
                var place = prediction.ToPlace();
                places.Add(place);
            }

            return places;
        }

        public static Place ToPlace(this DtoPrediction dto)
        {
            string specification, subSpecification;
            // With two or more terms, the second term becomes the subtitle: terms "Main St" and
            // "Springfield" give "Springfield". With fewer terms, the structured formatting's
            // secondary text is used instead.
            if (dto.terms.Count >= 2)
            {
                specification = dto.terms[0].value;
                subSpecification = dto.terms[1].value;
            }
            else
            {
                specification = dto.structured_formatting.main_text;
                subSpecification = dto.structured_formatting.secondary_text;
            }


            //  place
            specification = dto.description;
            var id = dto.place_id;
            // The displayed name is the full description rather than the first term, because
            // specification was reassigned from it just above.
            var name = specification;
            // Predictions carry no coordinates, so both stay null until a detail lookup supplies
            // them.
            double? latitude = null;
            double? longitude = null;
            // A missing distance stays null; otherwise it is passed on as a double.
            var distance = dto.distance_meters == null ? null : (double?)dto.distance_meters;
            return new Place(id, name, subSpecification, latitude, longitude, distance);
        }

        public static Place ToPlace(this DtoGooglePlaceDetailResult placeDetail)
        {
            var id = placeDetail.result.place_id;
            var name = placeDetail.result.name;

            //  we need to search the address location that is more probable to be the city
            //  this is done by searching the first address component whose name begins with the place name
            //  and getting the component located at one position after
            //  if not found we simply get the component located in the 1st position
            string subSpecification;

            // Finds the first component whose long name is a case-insensitive prefix of the place
            // name. For "Paris Opera" with components "Paris", "Île-de-France" and "France",
            // "Paris" matches at index 0, so the subtitle becomes "Île-de-France".
            var firstAddressComponent = placeDetail.result.address_components.FirstOrDefault(ac => name.StartsWith(ac.long_name, StringComparison.OrdinalIgnoreCase));
            if (firstAddressComponent != null)
            {
                var index = placeDetail.result.address_components.IndexOf(firstAddressComponent);
                // A match in the last position has no following component, so the subtitle is
                // null.
                subSpecification = index + 1 < placeDetail.result.address_components.Count ? placeDetail.result.address_components[index + 1].long_name : null;
            }
            else
            {
                // If nothing matches, the second component is used, or null when there are fewer
                // than two components.
                subSpecification = placeDetail.result.address_components.Count > 1 ? placeDetail.result.address_components[1].long_name : null;
            }

            var latitude = placeDetail.result.geometry.location.lat;
            var longitude = placeDetail.result.geometry.location.lng;

            // Detail results carry coordinates but no distance, so the last argument is null.
            return new Place
                   (
                       id,
                       name,
                       subSpecification,
                       latitude,
                       longitude,
                       null
                   );
        }


        public static CustomerConsent ToCustomerConsent(this DtoConsent dto)
        {
            return new CustomerConsent(dto.key, dto.value, dto.date);
        }

        /// <summary>
        /// The model's Timestamp is written to date, mirroring ToCustomerConsent, so a round trip
        /// keeps the key, value and date.
        /// </summary>
        public static DtoConsent ToDtoConsent(this CustomerConsent consent)
        {
            return new DtoConsent
            {
                key = consent.Key,
                value = consent.Value,
                date = consent.Timestamp
            };
        }

        public static IEnumerable<DtoConsent> ToDtoConsents(this IEnumerable<CustomerConsent> consents)
        {
            return consents.Select(c => c.ToDtoConsent());
        }

        public static IEnumerable<CustomerConsent> ToCustomerConsents(this IEnumerable<DtoConsent> dtos)
        {
            return dtos.Select(c => c.ToCustomerConsent());
        }

        public static BannerAction ToBannerAction(this DtoAction dto)
        {
            return new BannerAction(dto.type, dto.content, dto.token);
        }

        public static Banner ToBanner(this DtoBanner dto)
        {
            // A fresh id is generated on every call, so enumerating the lazy result of ToBanners
            // twice gives banners with different ids.
            var id = Guid.NewGuid().ToString();
            BannerImagePosition iconPosition = BannerImagePosition.Right;
            // A missing icon position, or any value other than left or right in any letter case,
            // leaves the default Right.
            if(!string.IsNullOrEmpty(dto.iconPosition))
            {
                switch(dto.iconPosition.ToLower())
                {
                    case "left": iconPosition = BannerImagePosition.Left; break;
                    case "right": iconPosition = BannerImagePosition.Right; break;
                    default: break;
                }
            }

            return new Banner(id, dto.title, dto.cta, dto.body, dto.icon, dto.action?.ToBannerAction(), dto.backgroundColor, dto.textColor, dto.iconOpacity, iconPosition);
        }

        public static IEnumerable<Banner> ToBanners(this IEnumerable<DtoBanner> dtos)
        {
            return dtos.Select(d => d.ToBanner());
        }
    }
}
