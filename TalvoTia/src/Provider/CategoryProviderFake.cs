/*
 * Produces random categories locally, with no network call, as an alternative to the API provider.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bogus.DataSets;
using Veltalix.Forms.Model;
using TalvoTia.Provider.Core;

namespace TalvoTia.Provider
{
    public class CategoryProviderFake : CategoryProvider
    {
        public CategoryProviderFake()
        {
        }

        /// <summary>
        /// All filter arguments are ignored, and each call returns a completed, successful result.
        /// </summary>
        public Task<CallResult<IEnumerable<Category>>> GetCategories(string product, double? latitude, double? longitude, string circuitId, double? radiusKm)
        {
            var lorem = new Lorem("it");

            // Random.Next excludes its upper bound, so each call makes 5 to 9 categories. Their
            // ids run "0" upwards, and each name is a Bogus word from the "it" locale.
            var n = new Random().Next(5, 10);

            var categories = new List<Category>();

            for (var i = 0; i < n; i++)
            {
                var categoryId = i.ToString();
                var categoryName = lorem.Word();

                var category = new Category(categoryId, categoryName);

                categories.Add(category);
            }

            IEnumerable<Category> response = categories;

            return Task.FromResult(new CallResult<IEnumerable<Category>>(CallStatus.Succeeded, response));
        }
    }
}
