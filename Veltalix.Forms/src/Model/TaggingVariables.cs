/*
 * Typed tagging variables and the fixed variable names they are tagged under. A TaggingVariable
 * pairs one of these definitions with a typed value.
 */
using Veltalix.Forms.Model.Core;

namespace Veltalix.Forms.Model
{
    public class TaggingVariable<T> : TagData
    {
        public TaggingVariableDefinition Definition { get; }

        public T Value { get; }

        /// <summary>
        /// The explicit interface member boxes the typed value, so code holding only a TagData
        /// still gets it as an object.
        /// </summary>
        object TagData.Value => Value;

        public TaggingVariable(TaggingVariableDefinition taggingVariableDefinition, T value)
        {
            Definition = taggingVariableDefinition;
            Value = value;
        }
    }

    public class TaggingPageName : TaggingVariableDefinition
    {
        /// <summary>
        /// These names are fixed strings, so every variable built with this definition is sent
        /// under the same name.
        /// </summary>
        public string VariableName => "page_name";
    }

    public class TaggingPageSection : TaggingVariableDefinition
    {
        public string VariableName => "page_section";
    }

    public class TaggingFormName : TaggingVariableDefinition
    {
        public string VariableName => "form_name";
    }

    public class TaggingMerchantId : TaggingVariableDefinition
    {
        public string VariableName => "merchant_id";
    }
}
