/*
 * Reads query parameters from URIs: the "link" value of action URLs, a key to value dictionary,
 * and a DeepLink built from host, path, scheme and query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Veltalix.Model.Core;

namespace Veltalix.Forms.Extensions
{
    using Model;

    public static class UriExtensions
    {
        public static string LinkFromMappActionUrl(this Uri mappActionUrl)
        {
            if (mappActionUrl.Scheme == "apxaction" || mappActionUrl.Scheme == "apx")
            {
                var queryParams = HttpUtility.ParseQueryString(mappActionUrl.Query);
                return queryParams.Get("link");
            }
            return null;
        }

        /// <summary>
        /// Returns null, not an empty dictionary, for a null uri or a query with no named keys.
        /// </summary>
        public static Dictionary<string, string> ToQueryParams(this Uri uri)
        {
            if (uri is null)
            {
                return null;
            }

            var parsedQuery = HttpUtility.ParseQueryString(uri.Query);
            // ParseQueryString files entries without "=" under a null key, and those are dropped
            // here.
            var keys = parsedQuery.AllKeys.Where(k => k != null).ToList();

            if (keys.Count == 0)
            {
                return null;
            }

            var result = new Dictionary<string, string>();

            for (var i = 0; i < keys.Count; i++)
            {
                // For a repeated key Get joins the values with commas, so "?a=1&a=2" stores "1,2".
                result.Add(keys[i], parsedQuery.Get(keys[i]));
            }

            return result;
        }

        /// <summary>
        /// Unlike ToQueryParams, this reads uri.Host directly, so uri must not be null.
        /// </summary>
        public static DeepLink ToDeepLinkObject(this Uri uri)
        {
            return new DeepLink(uri.Host, uri.AbsolutePath, uri.Scheme, uri.ToQueryParams());
        }
    }
}
