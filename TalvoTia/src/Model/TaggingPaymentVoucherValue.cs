/*
 * Declares a tagging variable definition exposing a constant variable name.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingPaymentVoucherValue : TaggingVariableDefinition
    {
        public string VariableName => "payment_voucher_value";
    }
}
