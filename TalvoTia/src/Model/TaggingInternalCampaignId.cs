/*
 * Declares a tagging variable definition returning one constant variable name.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingInternalCampaignId : TaggingVariableDefinition
    {
        public string VariableName => "internal_campaign_id";
    }
}
