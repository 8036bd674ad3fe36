/*
 * Tagging variable definition returning the same variable name every time.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingPageFiltersValue : TaggingVariableDefinition
    {
        public string VariableName => "page_filters_value";
    }
}
