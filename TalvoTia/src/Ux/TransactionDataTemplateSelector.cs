/*
 * Chooses a template for each row of a transaction list by runtime type: spacer rows get the
 * spacing template and transaction cells get the transaction template.
 */
using TalvoTia.ViewModel;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    public class TransactionDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TransactionTemplate { get; set; }
        public DataTemplate SpacingRowTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DataTemplate template = null;
            // Cases are tested in order; a null item or any other type leaves template null.
            switch (item)
            {
                case DisplaySpacingRow _:
                    template = SpacingRowTemplate;
                    break;
                case DisplayTransactionCell _:
                    template = TransactionTemplate;
                    break;
            }
            return template;
        }
    }
}
