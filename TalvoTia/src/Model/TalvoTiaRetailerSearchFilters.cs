/*
 * Builds the retailer search filters for the map from the store's current account.
 * GetDefaultFilters is the base for every public factory. It takes product and circuit ids from
 * the current account, or falls back to Default when there is none. The other factories then layer
 * a name, a category restriction, the e-merchant flag or an ordering on top through With* methods.
 * ProductCategories pairs one product id with its category ids. Each With* call returns a new
 * instance that carries the other properties over, so no instance changes after construction.
 */
using System.Collections.Immutable;
using Veltalix.Core.ViewModels;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using TalvoTia.Store;
using System.Collections.Generic;
using System.Linq;

namespace TalvoTia.Model
{
    public readonly struct ProductCategories
    {
        public string ProductId { get; }
        public ImmutableArray<string> Categories { get; }

        public ProductCategories(string productId, IEnumerable<string> categories)
        {
            ProductId = productId;
            // Snapshot of the categories taken now as an immutable array, so later changes to the
            // source sequence are not seen.
            Categories = ImmutableArray.ToImmutableArray(categories);
        }
    }

    public class TalvoTiaRetailerSearchFilters : RetailerSearchFilters
    {
        public string Name { get; }
        public string SupportedProducts { get; }
        public string CircuitId { get; }
        public ImmutableArray<ProductCategories>? ProductCategories { get; }
        public OrderType? OrderBy { get; }
        public bool? IsEmerchant { get; }

        public TalvoTiaRetailerSearchFilters(string supportedProducts, string name, string circuitId, IEnumerable<ProductCategories> productCategories, OrderType? orderBy, bool? isEmerchant)
        {
            SupportedProducts = supportedProducts;
            Name = name;
            CircuitId = circuitId;
            // A null sequence is stored as a present nullable holding a default (uninitialized)
            // array, so ProductCategories.HasValue is true even with no categories. Only the
            // parameterless constructor leaves it null.
            ProductCategories = productCategories != null ? ImmutableArray.ToImmutableArray(productCategories) : default(ImmutableArray<ProductCategories>);
            OrderBy = orderBy;
            IsEmerchant = isEmerchant;
        }

        /// <summary>
        /// Leaves every property null.
        /// </summary>
        public TalvoTiaRetailerSearchFilters() {}

        // The following two functions return the filters the user sees when visiting the map screen during its navigation.
        // The first one is a special one that does not pass anything besides the currently selected account.
        // The second one adds the categories selected from the filters popup to these default filters on top of the above mentioned ones.

        public static TalvoTiaRetailerSearchFilters GetDefaultFilters(TalvoTiaStore store)
        {
            // Used as is when no account is selected: only the fixed SupportedProducts value is
            // set and every other filter is null.
            var filters = Default;
            var currentAccount = store.State.TcContextState.CurrentAccount;
            // With an account, its ProductId replaces the fixed SupportedProducts value and its
            // CircuitId is added; categories stay unset because productCategories is null here.
            if (currentAccount != null)
            {
                var productId = currentAccount.Value.ProductId;
                var circuitId = currentAccount.Value.CircuitId;
                IEnumerable<ProductCategories> productCategories = null;
                filters = new TalvoTiaRetailerSearchFilters(productId, name: null, circuitId, productCategories, orderBy: null, isEmerchant: null);
            }

            return filters;
        }

        public static TalvoTiaRetailerSearchFilters GetCategoryFilters(TalvoTiaStore store, IEnumerable<DisplayCategory> filterCategories)
        {
            var filters = GetDefaultFilters(store);
            var productCategories = GetProductCategories(store, filterCategories);
            // GetProductCategories returns null for an empty or all-option selection, and the
            // default filters are then returned unchanged.
            if (productCategories != null)
                filters = filters.WithProductCategories(productCategories);
            return filters;
        }

        public static TalvoTiaRetailerSearchFilters GetAutocompleteFilters(TalvoTiaStore store, string autocompleteQuery)
        {
            // Sets Name even when the query is null or empty, unlike
            // GetEmerchantAutocompleteFilters, which skips those.
            return GetDefaultFilters(store).WithName(autocompleteQuery);
        }

        public static TalvoTiaRetailerSearchFilters GetEmerchantAutocompleteFilters(TalvoTiaStore store, IEnumerable<DisplayCategory> filterCategories, string autocompleteQuery)
        {
              var filters = GetDefaultFilters(store);
              if (!string.IsNullOrEmpty(autocompleteQuery)) 
              {
                  filters = filters.WithName(autocompleteQuery); 
              } 
              var productCategories = GetProductCategories(store, filterCategories);
              if (productCategories != null)
                  filters = filters.WithProductCategories(productCategories);
              // Applied last and unconditionally, so every result of this factory is an e-merchant
              // search ordered by distance.
              filters = filters.WithIsEmerchant(true).WithOrderBy(Model.OrderType.distance);
              return filters;
        }

        private static IEnumerable<ProductCategories> GetProductCategories(TalvoTiaStore store, IEnumerable<DisplayCategory> filterCategories)
        {
            IEnumerable<ProductCategories> productCategories = null;
            var currentAccount = store.State.TcContextState.CurrentAccount;
            // "Todos" category shows everything when used. The way to consider it is to remove productCategories
            if (currentAccount != null && filterCategories != null && filterCategories.Any() && !filterCategories.Where(c => c.Id == ApiCollectionViewModel.ANY_OPTION).Any())
            {
                // A single entry pairs the account's ProductId with the RetailerIdEquatable of
                // each selected category, in selection order.
                var cats = new ProductCategories(currentAccount.Value.ProductId, filterCategories.Select(c => c.RetailerIdEquatable));
                productCategories = new List<ProductCategories> { cats };
            }
            return productCategories;
        }
		/// <summary>
		/// A property, so every access builds a fresh instance and no object is shared between
		/// callers.
		/// </summary>
		private static TalvoTiaRetailerSearchFilters Default =>
                    new TalvoTiaRetailerSearchFilters("TRS", null, null, null, null, null);

        public TalvoTiaRetailerSearchFilters WithProductCategories(IEnumerable<ProductCategories> productCategories) =>
                    new TalvoTiaRetailerSearchFilters(SupportedProducts, Name, CircuitId, productCategories, OrderBy, IsEmerchant);

        /// <summary>
        /// The With* methods that keep the categories box the nullable array through object to pass
        /// it as IEnumerable. The constructor then rebuilds it in the new instance while every
        /// other property is kept.
        /// </summary>
        public TalvoTiaRetailerSearchFilters WithName(string name) =>
                    new TalvoTiaRetailerSearchFilters(SupportedProducts, name, CircuitId, (IEnumerable<ProductCategories>)(object)ProductCategories, OrderBy, IsEmerchant);

        public TalvoTiaRetailerSearchFilters WithOrderBy(OrderType? orderBy) =>
                    new TalvoTiaRetailerSearchFilters(SupportedProducts, Name, CircuitId, (IEnumerable<ProductCategories>)(object)ProductCategories, orderBy, IsEmerchant);

        public TalvoTiaRetailerSearchFilters WithIsEmerchant(bool? isEmerchant) =>
                    new TalvoTiaRetailerSearchFilters(SupportedProducts, Name, CircuitId, (IEnumerable<ProductCategories>)(object)ProductCategories, OrderBy, isEmerchant);

	}
}
