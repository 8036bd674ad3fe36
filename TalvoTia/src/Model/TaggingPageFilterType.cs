/*
 * Declares a tagging variable definition exposing a fixed variable name.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingPageFilterType : TaggingVariableDefinition
    {
        public string VariableName => "page_filters_type";
    }
}
