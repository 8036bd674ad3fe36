/*
 * Turns a component and an optional subcomponent into Tealium variables and tracks them.
 * TagPageView sends them under "view". TagEvent adds the event fields and any extra tag data, then
 * sends them under "link". Both paths build their variables through GetPageVariables, which asks
 * whichever of the two objects are Taggable for each entry of the fixed PageVariables list.
 */
using System.Collections.Generic;
using System.Linq;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using TalvoTia.Model;
using VueSharp;

namespace TalvoTia.Service
{
    /// <summary>
    /// Sends page views and user events to Tealium, with the page variables that the component and
    /// subcomponent give when they are Taggable.
    /// </summary>
    public class TalvoTiaTagger : Tagger
    {
        /// <summary>
        /// These are the variables asked of each Taggable. A page variable left out of this array
        /// is never collected here, even if a Taggable could supply it.
        /// </summary>
        private static readonly TaggingVariableDefinition[] PageVariables =
        {
            new TaggingPageName(),
            new TaggingPageSection(),
            new TaggingFormName(),
            new TaggingMerchantId(),
            new TaggingMerchantDistanceMeters(),
            new TaggingPaymentVoucherType(),
            new TaggingPaymentVoucherValue()
        };

        private TealiumService TealiumService { get; }

        public TalvoTiaTagger(TealiumService tealiumService)
        {
            TealiumService = tealiumService;
        }

        public void TagPageView(Component component)
        {
            // Passing null leaves the component as the only possible source of page variables.
            TagPageView(component, null);
        }

        public void TagPageView(Component parentComponent, Subcomponent subcomponent)
        {
            TealiumService.GetTealium().Track("view", GetPageVariables(parentComponent, subcomponent));
        }

        public void TagEvent(TaggingEventDefinition model, Component component, Subcomponent subcomponent = null, IEnumerable<TagData> data = null)
        {
            var variables = GetPageVariables(component, subcomponent);
            // EventNames are joined with commas, so ["a", "b"] gives "a,b". A null list gives an
            // empty string.
            variables["event_name"] = string.Join(",", model.EventNames ?? Enumerable.Empty<string>());
            variables["event_action"] = model.Action;
            variables["event_section"] = model.Section;
            variables["event_label"] = model.Label;

            // Null entries, and entries without a definition, are skipped. The extra data is
            // written after the event fields, so a definition with the same variable name
            // overwrites them.
            foreach (var tagData in (data ?? Enumerable.Empty<TagData>()).Where(d => d?.Definition != null))
            {
                variables[tagData.Definition.VariableName] = tagData.Value;
            }

            TealiumService.GetTealium().Track("link", variables);
        }

        /// <summary>
        /// A value from the subcomponent wins over the component's value of the same variable.
        /// </summary>
        private static Dictionary<string, object> GetPageVariables(Component component, Subcomponent subcomponent)
        {
            var variables = new Dictionary<string, object>();

            // OfType skips a null or non-Taggable argument. The subcomponent comes second in the
            // array, which is how its values overwrite the component's.
            foreach (var taggable in new object[] { component, subcomponent }.OfType<Taggable>())
            {
                foreach (var definition in PageVariables)
                {
                    var tagData = taggable.GetTagData(definition);
                    // A null answer leaves any value already set, so the component's value
                    // survives when the subcomponent has none.
                    if (tagData != null)
                    {
                        variables[definition.VariableName] = tagData.Value;
                    }
                }
            }

            return variables;
        }
    }
}
