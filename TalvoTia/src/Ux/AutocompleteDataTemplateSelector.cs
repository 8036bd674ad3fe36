/*
 * Picks the row template for autocomplete results, giving retailer items the retailer template and
 * place items the place template.
 */
using Veltalix.Forms.ViewModel;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    public class AutocompleteDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PlaceTemplate { get; set; }
        public DataTemplate RetailerTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items of any other type, including null, match neither check and get null.
            DataTemplate template = null;

            if (item is DisplayRetailer)
            {
                template = RetailerTemplate;
            }
            else if (item is DisplayPlace)
            {
                template = PlaceTemplate;
            }

            return template;
        }
    }
}
