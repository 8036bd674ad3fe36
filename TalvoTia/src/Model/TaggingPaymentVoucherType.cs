/*
 * Tagging variable definition whose variable name is fixed in code.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingPaymentVoucherType : TaggingVariableDefinition
    {
        public string VariableName => "payment_voucher_type";
    }
}
