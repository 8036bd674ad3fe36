using Veltalix.Forms.Model.Core;
using Xamarin.Forms;

namespace Veltalix.Forms.Service.Core
{
    public interface EntityTranslator
    {
        string TranslateEntityName(LocalizableEntity entity, string locale);
    }

    /// <summary>
    /// The images that go with the store categories.
    /// </summary>
    public interface Iconography
    {
        ImageSource GetCategoryCarouselImage(string categoryId);

        ImageSource GetCategoryIcon(string categoryId);

        ImageSource GetProductCategoryIcon(string categoryId);
    }
}
