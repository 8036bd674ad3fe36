/*
 * Fetches categories for a product asynchronously; latitude, longitude and radius are nullable, so
 * callers may leave them out.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;

namespace TalvoTia.Provider.Core
{
    public interface CategoryProvider
    {
        Task<CallResult<IEnumerable<Category>>> GetCategories(string product, double? latitude, double? longitude, string circuitId, double? radiusKm);
    }
}
