/*
 * Chooses a template for each item in a store list by runtime type, mapping spacer rows to the
 * spacing template and retailer items to the store template.
 */
using Veltalix.Forms.ViewModel;
using TalvoTia.ViewModel;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    public class StoreDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StoreTemplate { get; set; }
        public DataTemplate SpacingRowTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DataTemplate template = null;
            // Unmatched types and null items return null.
            switch (item)
            {
                case DisplaySpacingRow _:
                    template = SpacingRowTemplate;
                    break;
                case DisplayRetailer _:
                    template = StoreTemplate;
                    break;
            }
            return template;
        }
    }
}
