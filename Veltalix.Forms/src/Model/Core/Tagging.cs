using System.Collections.Generic;

namespace Veltalix.Forms.Model.Core
{
    /// <summary>
    /// The name of a variable sent with a tagged event.
    /// </summary>
    public interface TaggingVariableDefinition
    {
        string VariableName { get; }
    }

    /// <summary>
    /// A variable value sent with a tagged event.
    /// </summary>
    public interface TagData
    {
        TaggingVariableDefinition Definition { get; }

        object Value { get; }
    }

    public class TagData<T>
    {
        public TaggingVariableDefinition Definition { get; set; }

        public T Value { get; set; }
    }

    /// <summary>
    /// A user event to tag: the event names it counts for, and its action, section and label.
    /// </summary>
    public class TaggingEventDefinition
    {
        public IEnumerable<string> EventNames { get; }

        public string Action { get; }

        public string Section { get; }

        public string Label { get; }

        public TaggingEventDefinition(IEnumerable<string> categories, string gestureType, string actionType, string actionDetail)
        {
            EventNames = categories;
            Action = gestureType;
            Section = actionType;
            Label = actionDetail;
        }
    }
}
