/*
 * Maps API DTOs into app model objects through extension methods. ToHomeContentTemplate walks the
 * template contents and keeps banners plus any info box or carousel offered for the given service.
 * It gives each kept element a zero-based index among elements of its own kind, and passes a null
 * list when nothing is kept. Localized titles are chosen by GetLocalizedString with a fallback
 * language, and string enum values are parsed by ToEnum with a default. The other mappers copy
 * fields one to one, and their collection forms map lazily through Select.
 */
using System;
using System.Linq;
using NGettext;

using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;

using TalvoTia.Dto;
using TalvoTia.Model;
using TalvoTia.Provider.Core;

namespace TalvoTia.Xform
{
    public static class DtoXformExtensions
    {
        /// <summary>
        /// Returns a new BannerCarousel that carries no data from the DTO.
        /// </summary>
        public static BannerCarousel ToBannerCarousel(this DtoBanners dtos)
        {
            return new BannerCarousel();
        }

        public static InfoBox ToInfoBox(this DtoInfoBox dto, string twoLetterIsoLanguageName, string twoLetterIsoFallbackLanguageName)
        {
            var title = dto.LocalizedTitles.GetLocalizedString(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
            var text = dto.LocalizedTexts.GetLocalizedString(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);

            return new InfoBox(title, text, dto.Closable, dto.AvailableServices);
        }

        public static StoreCarousel ToStoreCarousel(this DtoStoreCarousel dto, string twoLetterIsoLanguageName, string twoLetterIsoFallbackLanguageName)
        {
            var title = dto.LocalizedTitles.GetLocalizedString(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
            var actionTitle = dto.LocalizedActionTitles.GetLocalizedString(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
            // A missing or unrecognized filter type becomes StoreFilterType.Unknown.
            var filterType = dto.FilterType.ToEnum<StoreFilterType>(StoreFilterType.Unknown);

            return new StoreCarousel(title, actionTitle, filterType, dto.GivenFilter, dto.NumberOfElements, dto.AvailableServices, dto.IsOnlineStores);
        }

        public static GiftCardCarousel ToGiftCardCarousel(this DtoGiftCardCarousel dto, string twoLetterIsoLanguageName, string twoLetterIsoFallbackLanguageName)
        {
            var title = dto.LocalizedTitles.GetLocalizedString(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
            var actionTitle = dto.LocalizedActionTitles.GetLocalizedString(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
            var subtitle = dto.LocalizedSubtitles.GetLocalizedString(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
            var items = new System.Collections.Generic.List<GiftCard>();

            // Items are copied in order, one GiftCard per DTO item.
            foreach (var dtoItem in dto.Items)
            {
                var item = new GiftCard(dtoItem.Id, dtoItem.ImageUri, dtoItem.ActionUri, dtoItem.HasToken);
                items.Add(item);
            }

            return new GiftCardCarousel(title, actionTitle, subtitle, dto.AvailableServices, items, dto.ActionUri);
        }

        /// <summary>
        /// Keeps DTO order, and filters and indexes each element as described for each case below.
        /// </summary>
        public static HomeContentTemplate ToHomeContentTemplate(this DtoHomeContentTemplate dto, string service, string twoLetterIsoLanguageName, string twoLetterIsoFallbackLanguageName)
        {
            System.Collections.Generic.IList<HomeTemplateElement> elements = new System.Collections.Generic.List<HomeTemplateElement>();

            foreach (var dtoElement in dto.Contents)
            {
                HomeTemplateElement? element = null;
                var idx = 0;

                switch (dtoElement)
                {
                    // Banners are kept whatever the service, because this case has no service
                    // check.
                    case DtoBanners dtoBanners: // minimale
                        element = dtoBanners.ToBannerCarousel();
                        // Counts elements of the same kind already added, giving a per-kind index.
                        // For example, contents [banner, info box, banner] get the indexes 0, 0
                        // and 1.
                        idx = elements.Count(element => element is BannerCarousel);
                        break;
                    // A null AvailableServices list, or one that lacks the service, makes the
                    // guard false, so the element falls to default and is dropped.
                    case DtoInfoBox dtoInfoBox when dtoInfoBox.AvailableServices?.Contains(service) == true: // minimale
                        element = dtoInfoBox.ToInfoBox(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
                        idx = elements.Count(element => element is InfoBox);
                        break;
                    case DtoStoreCarousel dtoStoreCarousel when dtoStoreCarousel.AvailableServices?.Contains(service) == true:
                        element = dtoStoreCarousel.ToStoreCarousel(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
                        idx = elements.Count(element => element is StoreCarousel);
                        break;
                    case DtoGiftCardCarousel dtoGiftCardCarousel when dtoGiftCardCarousel.AvailableServices?.Contains(service) == true: // minimale
                        element = dtoGiftCardCarousel.ToGiftCardCarousel(twoLetterIsoLanguageName, twoLetterIsoFallbackLanguageName);
                        idx = elements.Count(element => element is GiftCardCarousel);
                        break;
                    default:
                        break;
                }

                // Dropped or unknown content leaves element null and is not added, so it takes up
                // no index.
                if (element is not null)
                {
                    element.Idx = idx;
                    elements.Add(element);
                }
            }

            // An empty result is passed on as null, so consumers see null rather than an empty
            // list.
            if (elements.Count == 0)
            {
                elements = null;
            }

            return new HomeContentTemplate(elements);
        }

        /// <summary>
        /// Converts a string to a Enum, only if the string is a valid value,
        /// otherwise the `defaultValue` is returned.
        /// 
        /// If the first letter is lowercase this is capitalized before trying
        /// to parse to the Enum (specific for the API DTO).
        /// </summary>
        /// <typeparam name="T"> It must be an Enum, otherwise the conversion will fail. </typeparam>
        /// <param name="value"> Test string. </param>
        /// <param name="defaultValue"> Return value if `value` can't be converted to an Enum. </param>
        /// <returns> The converted Enum or `defaultValue`. </returns>
        public static T ToEnum<T>(this string value, T defaultValue) where T : struct
        {
            // Null and empty strings return the default without parsing.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            // Enum.TryParse ignores case here and also accepts numeric strings. For example, "2"
            // parses to the value 2 even if no member has it.
            bool isCaseInsensitiveConversionSuccessful = Enum.TryParse<T>(value, true, out var enumValue);

            // try to check the variant with capitalized first letter (specific for the API DTO)
            bool isCapitalizedConversionSuccessful = false;
            if (!isCaseInsensitiveConversionSuccessful)
            {
                // Upper-cases the first character and keeps the rest. For example, "online"
                // becomes "Online".
                var valueCapitalized = value.First().ToString().ToUpper() + value.Substring(1);
                isCapitalizedConversionSuccessful = Enum.TryParse<T>(valueCapitalized, true, out enumValue);
            }

            // The default is returned only when both attempts fail. On success, enumValue holds
            // the value from whichever attempt succeeded.
            if (!(isCaseInsensitiveConversionSuccessful || isCapitalizedConversionSuccessful))
            {
                return defaultValue;
            }

            return enumValue;
        }

        /// <summary>
        /// Venues are always marked as e-merchants and have no category, icon or website. City,
        /// state, country and address come from the nested location.
        /// </summary>
        public static Veltalix.Forms.Model.Retailer ToRetailer(this Dto.Venue venue)
            => new(
                id: venue.id,
                name: venue.name,
                municipalityName: venue.location.city,
                provinceName: venue.location.state,
                countryName: venue.location.country,
                address: venue.location.address,
                categoryRef: null,
                latitude: venue.location.lat,
                longitude: venue.location.lng,
                isEmerchant: true,
                iconRef: null,
                website: null
            );

        /// <summary>
        /// Select is lazy, so each venue is mapped when the sequence is enumerated, and again on
        /// every enumeration.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Veltalix.Forms.Model.Retailer> ToRetailers(this System.Collections.Generic.IEnumerable<Dto.Venue> venues)
            => venues.Select(v => v.ToRetailer());

        /// <summary>
        /// A response without portal_information maps with no token or profile id, nothing
        /// evaluated and no completion.
        /// </summary>
        public static Veltalix.Forms.Model.CustomerData ToCustomerData(this DtoCustomerData dto)
            => new TalvoTiaCustomerData(
                email: dto.email,
                firstName: dto.first_name,
                lastName: dto.last_name,
                webViewToken: dto.portal_information?.web_view_token,
                profileId: dto.portal_information?.user_profile_id,
                wasMandatoryInformationEvaluated: dto.portal_information?.mandatory_information_evaluation_flg ?? false,
                personalDataPercentageCompletion: dto.portal_information?.personal_data_percentage_completion ?? 0,
                mustViewWizard: !dto.has_term_and_use_accepted
            );

        /// <summary>
        /// The DTO's ref becomes the id and its description becomes the name.
        /// </summary>
        public static Veltalix.Forms.Model.Category ToCategory(this DtoCategory dto)
            => new(
                id: dto.@ref,
                name: dto.description
            );

        public static System.Collections.Generic.IEnumerable<Veltalix.Forms.Model.Category> ToCategories(this System.Collections.Generic.IEnumerable<DtoCategory> categories)
            => categories.Select(c => c.ToCategory());

        /// <summary>
        /// The DTO's province goes into countryName, provinceName is left null, and the icon is
        /// null.
        /// </summary>
        public static Veltalix.Forms.Model.Retailer ToRetailer(this DtoRetailer dto)
            => new(
                id: dto.store_ref,
                name: dto.store_name,
                municipalityName: dto.municipality_name,
                provinceName: null,
                countryName: dto.province,
                address: dto.address,
                categoryRef: dto.sector_category_ref,
                latitude: dto.latitude,
                longitude: dto.longitude,
                isEmerchant: dto.flg_emerchant,
                iconRef: null,
                website: dto.website
            );

        /// <summary>
        /// Lazy like the other Select-based collection mappers.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Veltalix.Forms.Model.Retailer> ToRetailers(this System.Collections.Generic.IEnumerable<DtoRetailer> dtos)
            => dtos.Select(d => d.ToRetailer());

        /// <summary>
        /// The account shows a campaign only when the campaign string is non-empty, and the numeric
        /// ref is turned into a string id.
        /// </summary>
        public static Account ToAccount(this DtoAccount dto)
        {
            var campaign = dto.campaign;
            var hasCampaign = !string.IsNullOrEmpty(campaign);

            return new Account(
                dto.@ref.ToString(),
                dto.service_description,
                dto.service,
                dto.circuit,
                dto.expire_date,
                dto.initial_amount,
                dto.residual_amount,
                hasCampaign,
                campaign);
        }

        public static System.Collections.Generic.IEnumerable<Account> ToAccounts(this System.Collections.Generic.IEnumerable<DtoAccount> dtos)
            => dtos.Select(a => a.ToAccount());

        /// <summary>
        /// The sector category ref is turned into a string, followed by amount, time and store
        /// name.
        /// </summary>
        public static Transaction ToTransaction(this DtoTransaction dto)
            => new(
                dto.sector_category_ref.ToString(),
                dto.amount,
                dto.datetime,
                dto.store_name);

        /// <summary>
        /// Maps the root's data list. The root's other members are not carried over.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Transaction> ToTransactions(this DtoTransactionsRoot dto)
            => dto.data.Select(t => t.ToTransaction());

        public static AccountUpdate ToAccountUpdate(this DtoAccountUpdate dto)
            => new(
                dto.expire_date,
                dto.residual_amount);

        public static Voucher ToVoucher(this DtoVoucher dto)
            => new(
                dto.@ref,
                dto.amount,
                dto.encrypt_code_line);

        /// <summary>
        /// Returns the value for the requested language when that key exists, and otherwise reads
        /// the fallback key with the indexer. If that key is missing too, the indexer throws
        /// KeyNotFoundException. For example, with keys "it" and "en", a request for "fr" with
        /// fallback "en" returns the "en" text.
        /// </summary>
        private static string GetLocalizedString(this System.Collections.Generic.Dictionary<string, string> dict, string twoLetterIsoLanguageName, string twoLetterIsoFallbackLanguageName)
        {
            string? localizedString = null;

            if (dict.ContainsKey(twoLetterIsoLanguageName))
            {
                localizedString = dict[twoLetterIsoLanguageName];
            }
            else
            {
                localizedString = dict[twoLetterIsoFallbackLanguageName];
            }

            return localizedString;
        }
    }
}
