/*
 * Turns domain and service models (banners, accounts, inbox items, categories, retailers,
 * transactions, vouchers and gift cards) into display objects for Xamarin.Forms views, each
 * through an extension method that copies fields and fills in presentation values such as colors,
 * margins and formatted text. Most single-item methods have a plural twin that applies them lazily
 * with Select, so each enumeration of the result redoes the conversion. Retailers and transactions
 * find their category by scanning the given category list for the first entry whose
 * RetailerIdEquatable equals their CategoryId, then convert it with ToDisplayCategory. The banner
 * and notification conversions read colors from Application.Current.Resources, so they need a
 * running application with those keys loaded.
 */
namespace TalvoTia.Xform
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Veltalix.Forms.Extensions;
    using Veltalix.Forms.Model;
    using Veltalix.Forms.Xform;
    using global::TalvoTia.ViewModel;
    using NGettext;
    using Xamarin.Forms;

    /// <summary>
    /// Stateless mapping helpers: every method builds a new display object from its input and keeps
    /// nothing between calls.
    /// </summary>
    public static class DisplayXformExtensions
    {
        /// <summary>
        /// Builds a banner view model in three steps: it derives the action type from the action's
        /// type string, fills the object with default colors, then overrides the colors the banner
        /// supplies.
        /// </summary>
        public static DisplayBanner ToDisplayBanner(this Banner banner)
        {
            // Stays None unless one of the four known type strings matches below.
            BannerActionType type = BannerActionType.None;

            // Matching ignores case, so "WebView" and "webview" give the same type; a null, empty
            // or unknown type leaves the action type at None while HasAction may still be true.
            if (banner.Action != null && !string.IsNullOrEmpty(banner.Action.Type))
                switch (banner.Action.Type.ToLower())
                {
                    case "external_link":
                        type = BannerActionType.OpenExternalBrowserLink;
                        break;
                    case "webview":
                        type = BannerActionType.OpenInternalWebViewLink;
                        break;
                    // "internal_webview" is a separate key from "webview": the first opens local
                    // HTML in the app's web view, the second opens a link there.
                    case "internal_webview":
                        type = BannerActionType.OpenInternalWebViewLocalHtml;
                        break;
                    case "deep_link":
                        type = BannerActionType.DeepLink;
                        break;
                    default:
                        break;
                }

            // The "tomato" resource is read even when the banner brings its own background, so
            // that key must exist either way. MustUseTokenWithAction is true only when there is an
            // action and its Token is set to true; a missing action or a null token both give
            // false.
            var displayBanner = new DisplayBanner
            {
                Id = banner.Id,                
                IconName = banner.Icon,
                Title = banner.Title,
                Body = banner.Body,
                HasAction = banner.Action != null,
                ActionContent = banner.Action?.Content,
                MustUseTokenWithAction = banner.Action != null && banner.Action.Token.HasValue ? banner.Action.Token.Value : false,
                ActionType = type,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["tomato"],
            };

            // Colors from the banner replace the white text and the "tomato" background only when
            // given; a non-null value must be a hex string that Color.FromHex can read.
            displayBanner.TextColor = banner.TextColor == null ? displayBanner.TextColor : Color.FromHex(banner.TextColor);
            displayBanner.BackgroundColor = banner.BackgroundColor == null ? displayBanner.BackgroundColor : Color.FromHex(banner.BackgroundColor);
            
            return displayBanner;
        }

        /// <summary>
        /// A null banner in the sequence fails when it is reached, because ToDisplayBanner reads
        /// its members directly.
        /// </summary>
        public static IEnumerable<DisplayBanner> ToDisplayBanners(this IEnumerable<Banner> banners)
        {
            // Lazy: each banner is converted again every time the sequence is enumerated.
            return banners.Select(s => s.ToDisplayBanner());
        }

        /// <summary>
        /// Copies the shown fields of an account view model into a selector item and attaches the
        /// given tap command, so one command can serve every item in a selector.
        /// </summary>
        public static DisplayAccountSelectorItem ToSelectorItem(this DisplayAccount displayAccount, Command<DisplayAccount> tapCommand, ICatalog catalog)
        {
            var displayAccountSelectorItem = new DisplayAccountSelectorItem
            {
                Id = displayAccount.Id,
                ProductId = displayAccount.ProductId,
                Amount = displayAccount.Amount,
                CampaignName = displayAccount.CampaignName,
                ExpirationDate = displayAccount.ExpirationDate,
                HasCampaign = displayAccount.HasCampaign,
                Name = displayAccount.Name,
                TapCommand = tapCommand
            };

            // A null catalog leaves the item unlocalized instead of failing.
            if (catalog != null)
                displayAccountSelectorItem.ApplyLocalization(catalog);

            return displayAccountSelectorItem;
        }

        /// <summary>
        /// Nothing is converted until the result is enumerated, so the catalog in use is the one
        /// passed here, even if the caller's state has changed by then.
        /// </summary>
        public static IEnumerable<DisplayAccountSelectorItem> ToSelectorItems(this IEnumerable<DisplayAccount> accounts, Command<DisplayAccount> tapCommand, ICatalog catalog)
        {
            // The same command and catalog are passed to every item.
            return accounts.Select(s => s.ToSelectorItem(tapCommand, catalog));
        }

        /// <summary>
        /// Maps an inbox item to a list cell: Subject becomes the title, Summary the subtitle, and
        /// IsRead chooses the colors below.
        /// </summary>
        public static DisplayNotificationCell ToDisplayNotificationCell(this InboxItem notification)
        {
            var cell = new DisplayNotificationCell()
            {
                Id = notification.Id,
                Title = notification.Subject,
                Subtitle = notification.Summary,
                SentDate = notification.SentDate,
                HasBeenRead = notification.IsRead
            };

            // Read cells take the "green" badge on a "whiteTwo" background; unread cells take the
            // "tomato" badge on white, so both resource keys must exist.
            if (cell.HasBeenRead)
            {
                cell.BadgeColor = (Color)Application.Current.Resources["green"];
                cell.BackgroundColor = (Color)Application.Current.Resources["whiteTwo"];
            }
            else
            {
                cell.BadgeColor = (Color)Application.Current.Resources["tomato"];
                cell.BackgroundColor = Color.White;
            }

            return cell;
        }

        /// <summary>
        /// ExternalMargin is not set here; ToDisplayFilterCategories sets it from each category's
        /// position in the list. DisplayName takes the already localized name of the category.
        /// </summary>
        public static DisplayFilterCategory ToDisplayFilterCategory(this Veltalix.Forms.ViewModel.DisplayCategory displayCategory)
        {
            return new DisplayFilterCategory
            {
                Id = displayCategory.Id,
                InvariantName = displayCategory.InvariantName,
                DisplayName =  displayCategory.LocalizedName,
                RetailerIdEquatable = displayCategory.RetailerIdEquatable,
            };
        }

        /// <summary>
        /// Wraps each converted category with a margin chosen by its index, giving a row of chips
        /// spaced evenly from the first one on.
        /// </summary>
        public static IEnumerable<DisplayFilterCategory> ToDisplayFilterCategories(this IEnumerable<Veltalix.Forms.ViewModel.DisplayCategory> displayCategories)
        {
            // The index comes from the position in the sequence, so the margins depend on the
            // order of the input.
            return displayCategories.Select((s, index) =>
            {
                var displayFilterCategory = s.ToDisplayFilterCategory();
                // The first chip gets 16 on every side, later ones drop the left margin, so
                // neighbours are 16 apart rather than 32. For three categories: (16),
                // (0,16,16,16), (0,16,16,16).
                displayFilterCategory.ExternalMargin = index == 0 ? new Thickness(16) : new Thickness(0, 16, 16, 16);
                return displayFilterCategory;
            });
        }
        
        /// <summary>
        /// Copies an account into its view model, with ResidualAmount shown as the account's
        /// Amount.
        /// </summary>
        public static DisplayAccount ToDisplayAccount(this Model.Account account, ICatalog catalog)
        {
            var displayAccount = new DisplayAccount
            {
                Id = account.Id,
                Name = account.Name,
                ProductId = account.ProductId,
                ExpirationDate = account.ExpirationDate,
                Amount = account.ResidualAmount,
                HasCampaign = account.HasCampaign,
                CampaignName = account.CampaignName
            };

            // Without a catalog the account keeps its untranslated texts.
            if (catalog != null)
                displayAccount.ApplyLocalization(catalog);

            return displayAccount;
        }

        /// <summary>
        /// Each account gets the same catalog; a null catalog leaves all of them unlocalized.
        /// </summary>
        public static IEnumerable<DisplayAccount> ToDisplayAccounts(this IEnumerable<Model.Account> accounts, ICatalog catalog)
        {
            return accounts.Select(account => account.ToDisplayAccount(catalog));
        }

        /// <summary>
        /// Finds the retailer's category by scanning the whole categories list, so converting n
        /// retailers against m categories costs about n×m comparisons.
        /// </summary>
        public static DisplayOnlineService ToDisplayOnlineService(this Retailer retailer, IEnumerable<Category> categories, Veltalix.Forms.Service.Core.EntityTranslator translator, Veltalix.Forms.Service.Core.Iconography iconography, string locale)
        {
            Veltalix.Forms.ViewModel.DisplayCategory displayCategory = null;
            // A retailer with no category id, or one that matches no category, gets a null
            // Category.
            if (retailer.CategoryId != null)
            {
                // Only the first category with a matching id is used; later duplicates are
                // ignored.
                var domainCategories = categories.Where(c => c.RetailerIdEquatable == retailer.CategoryId);
                if (domainCategories.Any())
                    displayCategory = domainCategories.First().ToDisplayCategory(translator, iconography, locale);                
            }

            // Only the id, name and website are copied from the retailer; the category comes from
            // the lookup above.
            var displayOnlineService = new DisplayOnlineService
            {
                Id =  retailer.Id,
                Category = displayCategory,
                Name = retailer.Name,
                WebSiteUrl = retailer.WebSiteUrl
            };

            return displayOnlineService; 
        }

        /// <summary>
        /// Passes the same categories, translator, iconography and locale to every retailer, so all
        /// of them are resolved against one category list.
        /// </summary>
        public static IEnumerable<DisplayOnlineService> ToDisplayOnlineServices(this IEnumerable<Retailer> retailers, IEnumerable<Category> categories, Veltalix.Forms.Service.Core.EntityTranslator translator, Veltalix.Forms.Service.Core.Iconography iconography, string locale)
        {
            return retailers.Select(r => r.ToDisplayOnlineService(categories, translator, iconography, locale));
        }

        /// <summary>
        /// Describes a physical store as a voucher owner: its category's localized name, or null
        /// when it has none, and its formatted address.
        /// </summary>
        public static DisplayVoucherOwnerInfo ToDisplayVoucherOwnerInfo(this Veltalix.Forms.ViewModel.DisplayRetailer retailer)
        {
            var displayVoucherOwnerInfo = new DisplayVoucherOwnerInfo
            {
                Id = retailer.Id,
                Category = retailer.Category?.LocalizedName,
                Name = retailer.Name,
                Address = retailer.FormattedAddress,
                Type = VoucherOwnerType.Store
            };

            return displayVoucherOwnerInfo;
        }

        /// <summary>
        /// An online service has no address, so Address is null; Category is also null when
        /// ToDisplayOnlineService found no matching category for it.
        /// </summary>
        public static DisplayVoucherOwnerInfo ToDisplayVoucherOwnerInfo(this DisplayOnlineService onlineService)
        {
            var displayVoucherOwnerInfo = new DisplayVoucherOwnerInfo
            {
                Id = onlineService.Id,
                Category = onlineService.Category?.LocalizedName,
                Name = onlineService.Name,
                Address = null,
                Type = VoucherOwnerType.OnlineService
            };

            return displayVoucherOwnerInfo;
        }

        /// <summary>
        /// Converts every category with the same translator, iconography and locale, keeping the
        /// input order.
        /// </summary>
        public static IEnumerable<Veltalix.Forms.ViewModel.DisplayCategory> ToDisplayCategories(this IEnumerable<Category> categories, Veltalix.Forms.Service.Core.EntityTranslator entityTranslator, Veltalix.Forms.Service.Core.Iconography iconography, string locale)
        {
            return categories.Select(c => 
                    c.ToDisplayCategory(entityTranslator, iconography, locale)); 
        }

        /// <summary>
        /// Keeps the raw Amount and Timestamp for views that format them themselves, unlike
        /// ToDisplayTransactionCell, which turns them into text.
        /// </summary>
        public static DisplayTransaction ToDisplayTransaction(this Model.Transaction transaction, IEnumerable<Category> categories, Veltalix.Forms.Service.Core.EntityTranslator translator, Veltalix.Forms.Service.Core.Iconography iconography, string locale)
        {   
            Veltalix.Forms.ViewModel.DisplayCategory displayCategory = null;
            // Same lookup as for retailers: a missing or unmatched category id leaves Category
            // null, and the first match wins.
            if (transaction.CategoryId != null)
            {
                var domainCategories =  categories.Where(c => c.RetailerIdEquatable == transaction.CategoryId);
                if (domainCategories.Any())
                    displayCategory = domainCategories.First().ToDisplayCategory(translator, iconography, locale);                
            }

            // The transaction carries no id into the display object, only its category, amount,
            // time and retailer name.
            var displayTransaction = new DisplayTransaction
            {
                Category = displayCategory,
                Amount = transaction.Amount,
                Timestamp = transaction.Timestamp,
                RetailerName = transaction.RetailerName
            };

            return displayTransaction;
        }

        public static IEnumerable<DisplayTransaction> ToDisplayTransactions(this IEnumerable<Model.Transaction> transactions, IEnumerable<Category> categories, Veltalix.Forms.Service.Core.EntityTranslator translator, Veltalix.Forms.Service.Core.Iconography iconography, string locale)
        {
            return transactions.Select(t => t.ToDisplayTransaction(categories, translator, iconography, locale));
        }

        /// <summary>
        /// Builds a ready-to-show list row in which the amount and date are already strings.
        /// </summary>
        public static DisplayTransactionCell ToDisplayTransactionCell(this Model.Transaction transaction, IEnumerable<Category> categories, Veltalix.Forms.Service.Core.EntityTranslator translator, Veltalix.Forms.Service.Core.Iconography iconography, string locale)
        {    
            Veltalix.Forms.ViewModel.DisplayCategory displayCategory = null;
            // The category is looked up only to supply its localized name, which stays null when
            // nothing matches.
            if (transaction.CategoryId != null)
            {
                var domainCategories = categories.Where(c => c.RetailerIdEquatable == transaction.CategoryId);
                if (domainCategories.Any())
                    displayCategory = domainCategories.First().ToDisplayCategory(translator, iconography, locale);                
            }

            // The amount is formatted with thousand separators and always ends in " €". The date
            // uses the current culture for the month name, so 5 March at 14:07 shows as "5 Mar,
            // 14:07" under an English culture.
            var displayTransaction = new DisplayTransactionCell
            {                
                RetailerName = transaction.RetailerName,
                AmountText = $"{transaction.Amount.withThousandSeparatorFormatted()} €",
                DateText = transaction.Timestamp.ToString("d MMM, HH:mm"),
                CategoryName = displayCategory?.LocalizedName
            };

            return displayTransaction;
        }

        /// <summary>
        /// Resolves the category for each transaction separately, scanning the categories list once
        /// per row.
        /// </summary>
        public static IEnumerable<DisplayTransactionCell> ToDisplayTransactionCells(this IEnumerable<Model.Transaction> transactions, IEnumerable<Category> categories, Veltalix.Forms.Service.Core.EntityTranslator translator, Veltalix.Forms.Service.Core.Iconography iconography, string locale)
        {
            return transactions.Select(transaction => transaction.ToDisplayTransactionCell(categories, translator, iconography, locale));
        }

        /// <summary>
        /// Copies only the amount and code from the voucher; nothing else on it reaches the display
        /// object.
        /// </summary>
        public static DisplayVoucher ToDisplayVoucher(this Model.Voucher voucher, string ownerFullName)
        {   
            // The owner name comes from the caller, not from the voucher itself.
            var displayVoucher = new DisplayVoucher
            {                
                Amount = voucher.Amount,
                Code = voucher.Code,
                OwnerFullName = ownerFullName
            };

            return displayVoucher;
        }

        /// <summary>
        /// ImageUri becomes CardImageUri, and every item built with the same command shares it, so
        /// the command must work out which card was tapped.
        /// </summary>
        public static DisplayGiftCardCoverFlowItem ToDisplayCoverflowItem(this Model.GiftCard model, Command tapCommand)
        {
            var displayItem = new DisplayGiftCardCoverFlowItem()
            {
                ActionUri = model.ActionUri,
                CardImageUri = model.ImageUri,
                HasToken = model.HasToken,
                Id = model.Id,
                TapCommand = tapCommand                   
            };
            return displayItem;
        }

        /// <summary>
        /// The cover-flow items keep the order of the input models, and each one gets the same tap
        /// command.
        /// </summary>
        public static IEnumerable<DisplayGiftCardCoverFlowItem> ToDisplayCoverflowItems(this IEnumerable<Model.GiftCard> models, Command tapCommand)
        {
            return models.Select(m => m.ToDisplayCoverflowItem(tapCommand));
        }
    }
}
