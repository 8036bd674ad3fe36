using System.Collections.Generic;
using Veltalix.Forms.Model.Core;
using VueSharp;

namespace Veltalix.Forms.Service.Core
{
    /// <summary>
    /// Sends page views and user events to the analytics service.
    /// </summary>
    public interface Tagger
    {
        void TagPageView(Component component);

        void TagPageView(Component parentComponent, Subcomponent subcomponent);

        /// <summary>
        /// The page variables are asked from the component and the subcomponent when they are
        /// Taggable; data adds variables of the event itself.
        /// </summary>
        void TagEvent(TaggingEventDefinition model, Component component, Subcomponent subcomponent = null, IEnumerable<TagData> data = null);
    }
}
