/*
 * Declares a tagging variable definition whose variable name is a constant string.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingCustomerVoucherResidualValue : TaggingVariableDefinition
    {
        public string VariableName => "visitor_customer_voucher_residual_value";
    }
}
