/*
 * Declares a tagging variable definition with one constant name string.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingPaymentType : TaggingVariableDefinition
    {
        public string VariableName => "payment_type";
    }
}
