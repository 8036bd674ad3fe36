/*
 * Tagging variable definition whose name is a fixed string literal.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingInternalCampaignContent : TaggingVariableDefinition
    {
        public string VariableName => "internal_campaign_content";
    }
}
