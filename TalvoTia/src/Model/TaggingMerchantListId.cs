/*
 * Declares a tagging variable definition bound to a fixed name.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingMerchantListId : TaggingVariableDefinition
    {
        public string VariableName => "merchant_list_id";
    }
}
