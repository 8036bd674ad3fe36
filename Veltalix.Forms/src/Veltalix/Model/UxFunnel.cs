/*
 * Immutable descriptions of a funnel: its name and the ordered events the tracker expects.
 */
using System.Collections.Generic;

namespace Veltalix.Model
{
    /// <summary>
    /// A named sequence of user events.
    /// </summary>
    public class UxFunnel
    {
        public string Name { get; }

        /// <summary>
        /// The tracker lists this again on every tracked event, so a lazy sequence is run each
        /// time.
        /// </summary>
        public IEnumerable<UxEventDefinition> Events { get; }

        public UxFunnel(string name, IEnumerable<UxEventDefinition> events)
        {
            Name = name;
            Events = events;
        }
    }

    public class UxEventDefinition
    {
        public string Name { get; }

        /// <summary>
        /// An event counts only when both its name and its action equal the tracked ones.
        /// </summary>
        public string Action { get; }

        public UxEventDefinition(string name, string action)
        {
            Name = name;
            Action = action;
        }
    }
}
