/*
 * Tagging variable definition exposing a constant name for tagging use.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingInternalCampaignMedium : TaggingVariableDefinition
    {
        public string VariableName => "internal_campaign_medium";
    }
}
