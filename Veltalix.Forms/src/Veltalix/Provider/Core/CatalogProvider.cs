using System.Threading.Tasks;
using NGettext;

namespace Veltalix.Provider.Core
{
    public interface CatalogProvider
    {
        /// <summary>
        /// The catalog of the current language.
        /// </summary>
        Task<ICatalog> GetLocalCatalog();
    }
}
