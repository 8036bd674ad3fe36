/*
 * Describes a store lookup: a provider takes a search configuration and returns its retailers
 * wrapped in a CallResult. The configuration is an immutable struct whose arguments are all
 * optional. The With methods copy it with one argument changed, so a search can be narrowed or
 * widened step by step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;

namespace Veltalix.Forms.Provider.Core
{
    /// <summary>
    /// Each app fixes TSearchFilter to its own filter type, which then flows through the
    /// configuration to the provider.
    /// </summary>
    public interface RetailerProvider<TSearchFilter> where TSearchFilter : RetailerSearchFilters
    {
        Task<CallResult<IEnumerable<Retailer>>> GetRetailers(RetailerSearchConfiguration<TSearchFilter> searchConfiguration);
    }

    /// <summary>
    /// A store search: where to search, how far and how many, with the filters; distances are
    /// measured from the distance center point.
    /// </summary>
    public readonly struct RetailerSearchConfiguration<TSearchFilter> where TSearchFilter : RetailerSearchFilters
    {
        public double? CenterLatitude { get; }

        public double? CenterLongitude { get; }

        public double? RadiusKm { get; }

        public int? Limit { get; }

        public int? Page { get; }

        public CancellationToken? CancellationToken { get; }

        public TSearchFilter RetailerSearchFilters { get; }

        public double? DistanceCenterPointLatitude { get; }

        public double? DistanceCenterPointLongitude { get; }

        /// <summary>
        /// Milliseconds a test provider waits before answering.
        /// </summary>
        public int? TestDelay { get; }

        /// <summary>
        /// Every argument is optional, and an omitted one stays null or default. The offset
        /// argument is stored as Page, and maxRadius as RadiusKm.
        /// </summary>
        public RetailerSearchConfiguration(double? centerLatitude = null, double? centerLongitude = null, double? maxRadius = null, int? limit = null, int? offset = null, CancellationToken? cancellationToken = null, TSearchFilter retailerSearchFilters = default, double? distanceCenterPointLatitude = null, double? distanceCenterPointLongitude = null, int? testDelay = null)
        {
            CenterLatitude = centerLatitude;
            CenterLongitude = centerLongitude;
            RadiusKm = maxRadius;
            Limit = limit;
            Page = offset;
            CancellationToken = cancellationToken;
            RetailerSearchFilters = retailerSearchFilters;
            DistanceCenterPointLatitude = distanceCenterPointLatitude;
            DistanceCenterPointLongitude = distanceCenterPointLongitude;
            TestDelay = testDelay;
        }

        /// <summary>
        /// Copies the center, limit, page, token, filters and distance center into a new value. For
        /// example, WithRadius(5) on a search with RadiusKm 2 yields RadiusKm 5 and everything else
        /// listed here unchanged.
        /// </summary>
        public RetailerSearchConfiguration<TSearchFilter> WithRadius(double radius) =>
            new RetailerSearchConfiguration<TSearchFilter>(CenterLatitude, CenterLongitude, radius, Limit, Page, CancellationToken, RetailerSearchFilters, DistanceCenterPointLatitude, DistanceCenterPointLongitude);

        /// <summary>
        /// Replaces the limit only, copying the same fields as WithRadius.
        /// </summary>
        public RetailerSearchConfiguration<TSearchFilter> WithLimit(int limit) =>
            new RetailerSearchConfiguration<TSearchFilter>(CenterLatitude, CenterLongitude, RadiusKm, limit, Page, CancellationToken, RetailerSearchFilters, DistanceCenterPointLatitude, DistanceCenterPointLongitude);

        /// <summary>
        /// Replaces the filters only, copying the same fields as WithRadius.
        /// </summary>
        public RetailerSearchConfiguration<TSearchFilter> WithFilters(TSearchFilter filters) =>
            new RetailerSearchConfiguration<TSearchFilter>(CenterLatitude, CenterLongitude, RadiusKm, Limit, Page, CancellationToken, filters, DistanceCenterPointLatitude, DistanceCenterPointLongitude);
    }
}
