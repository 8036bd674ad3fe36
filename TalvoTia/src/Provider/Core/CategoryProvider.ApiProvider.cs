/*
 * Declares the one category lookup that the API-backed and fake category providers both implement.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;

namespace TalvoTia.Provider.Core
{
    public interface CategoryProvider : IApiProvider
    {
        Task<CallResult<IEnumerable<Category>>> GetCategories(string product, double? latitude, double? longitude, string circuitId, double? radiusKm);
    }
}
