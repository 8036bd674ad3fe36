/*
 * Tagging variable definition whose VariableName property returns a constant string.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingMerchantDistanceMeters : TaggingVariableDefinition
    {
        public string VariableName => "merchant_distance_meters";
    }
}
