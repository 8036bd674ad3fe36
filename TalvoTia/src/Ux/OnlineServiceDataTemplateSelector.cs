/*
 * Chooses a template for each item in an online-service list, separating spacer rows from service
 * rows by the item's runtime type.
 */
using TalvoTia.ViewModel;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    public class OnlineServiceDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OnlineServiceTemplate { get; set; }
        public DataTemplate SpacingRowTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DataTemplate template = null;
            // A null item or any other type matches no case, so the selector returns null.
            switch (item)
            {
                case DisplaySpacingRow _:
                    template = SpacingRowTemplate;
                    break;
                case DisplayOnlineService _:
                    template = OnlineServiceTemplate;
                    break;
            }
            return template;
        }
    }
}
