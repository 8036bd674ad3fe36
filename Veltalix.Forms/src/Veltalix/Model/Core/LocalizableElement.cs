using NGettext;

namespace Veltalix.Model.Core
{
    /// <summary>
    /// Something that takes its texts from a catalog.
    /// </summary>
    public interface LocalizableElement
    {
        void ApplyLocalization(ICatalog catalog);
    }
}
