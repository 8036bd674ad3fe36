/*
 * Tagging variable definition that exposes one constant variable name.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingMerchantListName : TaggingVariableDefinition
    {
        public string VariableName => "merchant_list_name";
    }
}
