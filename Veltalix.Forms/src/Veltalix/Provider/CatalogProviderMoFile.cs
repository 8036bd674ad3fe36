using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using NGettext;
using Veltalix.Provider.Core;

namespace Veltalix.Provider
{
    /// <summary>
    /// Catalogs read from gettext .mo files, one per language. Without a file for the language the
    /// fallback language's is used, and without either the texts stay as written in the code.
    /// </summary>
    public abstract class CatalogProviderMoFile : CatalogProvider
    {
        private LocaleProvider LocaleProvider { get; }

        private ICatalog Catalog { get; set; }

        private string CatalogLanguage { get; set; }

        protected CatalogProviderMoFile(LocaleProvider localeProvider)
        {
            LocaleProvider = localeProvider;
        }

        /// <summary>
        /// Null when there is no file for the language.
        /// </summary>
        protected abstract Stream GetMoFileStream(string language);

        public async Task<ICatalog> GetLocalCatalog()
        {
            var language = await LocaleProvider.GetTwoLetterIsoLanguageName();

            if (Catalog == null || CatalogLanguage != language)
            {
                var stream = GetMoFileStream(language);

                if (stream == null)
                {
                    language = await LocaleProvider.GetTwoLetterIsoFallbackLanguageName();
                    stream = GetMoFileStream(language);
                }

                using (stream)
                {
                    Catalog = stream == null ? new Catalog() : new Catalog(stream, new CultureInfo(language));
                }

                CatalogLanguage = await LocaleProvider.GetTwoLetterIsoLanguageName();
            }

            return Catalog;
        }
    }
}
