/*
 * Declares a tagging variable definition whose variable name never changes at runtime.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingCustomerVoucherTypeSelected : TaggingVariableDefinition
    {
        public string VariableName => "visitor_customer_voucher_type_selected";
    }
}
