/*
 * Declares a tagging variable definition with a fixed, constant variable name.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingCustomerVoucherExpiration : TaggingVariableDefinition
    {
        public string VariableName => "visitor_customer_voucher_expiration";
    }
}
