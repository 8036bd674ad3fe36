/*
 * Declares a tagging variable definition whose name is a constant.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingTransactionListTotalAmount : TaggingVariableDefinition
    {
        public string VariableName => "transaction_list_total_amount";
    }
}
