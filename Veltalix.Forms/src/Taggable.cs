using Veltalix.Forms.Model.Core;

namespace Veltalix.Forms
{
    /// <summary>
    /// A component that gives the values of the tagging variables of its page.
    /// </summary>
    public interface Taggable
    {
        /// <summary>
        /// Null when the component has no value for that variable.
        /// </summary>
        TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition);
    }
}
