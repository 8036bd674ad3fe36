/*
 * Declares a tagging variable definition with an unchanging variable name.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingInternalCampaignName : TaggingVariableDefinition
    {
        public string VariableName => "internal_campaign_name";
    }
}
