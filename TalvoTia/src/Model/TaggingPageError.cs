/*
 * Tagging variable definition whose variable name is a constant literal.
 */
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Model
{
    public class TaggingPageError : TaggingVariableDefinition
    {
        public string VariableName => "page_error";
    }
}
