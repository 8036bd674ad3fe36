/*
 * Supplies the base .mo catalog provider with translation files embedded in the app's assembly,
 * choosing the resource by language code.
 */
using System.IO;
using Veltalix.Provider;
using Veltalix.Provider.Core;

namespace TalvoTia.Provider
{
    public class TalvoTiaCatalogProvider : CatalogProviderMoFile
    {
        private const string LocalCatalogFileTemplateFileName = "TalvoTia.i18n.TalvoTia-<language>.mo";

        public TalvoTiaCatalogProvider(LocaleProvider localeProvider) : base(localeProvider)
        {
        }

        protected override Stream GetMoFileStream(string language)
        {
            // For example, language "de" gives "TalvoTia.i18n.TalvoTia-de.mo".
            var catalogResourceName = LocalCatalogFileTemplateFileName.Replace("<language>", language);
            // When no resource matches the language, GetManifestResourceStream returns null, and
            // that null is passed on to the base class.
            return typeof(App).Assembly.GetManifestResourceStream(catalogResourceName);
        }
    }
}
