/*
 * Tagging variable definition with a constant, read-only variable name.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingTransactionListDate : TaggingVariableDefinition
    {
        public string VariableName => "transaction_list_date";
    }
}
