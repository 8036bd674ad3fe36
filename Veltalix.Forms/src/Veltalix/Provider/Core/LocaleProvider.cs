using System.Threading.Tasks;

namespace Veltalix.Provider.Core
{
    public interface LocaleProvider
    {
        /// <summary>
        /// For example "it".
        /// </summary>
        Task<string> GetTwoLetterIsoLanguageName();

        Task<string> GetTwoLetterIsoFallbackLanguageName();

        /// <summary>
        /// For example "it-IT".
        /// </summary>
        Task<string> GetLocaleName();
    }
}
