/*
 * Holds the per-tab states of a whole tab bar; the list reference is stored as passed, so its
 * items can still change.
 */
using System.Collections.Generic;

namespace Veltalix.Forms.ViewModel
{
    public readonly struct TabBarQualification
    {
        public IList<TabBarItemQualification> ItemQualifications { get; }

        public TabBarQualification(IList<TabBarItemQualification> itemQualifications) =>
            ItemQualifications = itemQualifications;
    }
}
