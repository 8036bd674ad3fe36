/*
 * Tagging variable definition exposing a single constant variable name string.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingCustomerVoucherTypeList : TaggingVariableDefinition
    {
        public string VariableName => "visitor_customer_voucher_type_list";
    }
}
