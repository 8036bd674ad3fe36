/*
 * List item whose transaction fields are already-formatted strings, so no formatting or conversion
 * happens in this type.
 */
using Veltalix.Forms.ViewModel;

namespace TalvoTia.ViewModel
{
    public class DisplayTransactionCell : DisplayListItem
    {
        public string CategoryName { get; set; }
        public string RetailerName { get; set; }
        public string AmountText { get; set; }
        public string DateText { get; set; }
    }
}
