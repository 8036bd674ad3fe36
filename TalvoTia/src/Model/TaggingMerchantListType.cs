/*
 * Declares a tagging variable definition with a literal, constant name.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingMerchantListType : TaggingVariableDefinition
    {
        public string VariableName => "merchant_list_type";
    }
}
