/*
 * Immutable per-tab state for a tab bar: a tab id plus selected, disabled and authorization flags.
 * Each With method returns a copy that differs in one flag, so callers change an item by replacing
 * it.
 */
namespace Veltalix.Forms.ViewModel
{
    public readonly struct TabBarItemQualification
    {
        public string TabId { get; }
        public bool IsSelected { get; }
        public bool IsDisabled { get; }
        public bool RequireAuthorization { get; }

        /// <summary>
        /// The requiredAuthorization argument fills RequireAuthorization.
        /// </summary>
        public TabBarItemQualification(string tabId, bool isSelected, bool isDisabled, bool requiredAuthorization)
        {
            TabId = tabId;
            IsSelected = isSelected;
            IsDisabled = isDisabled;
            RequireAuthorization = requiredAuthorization;
        }

        public TabBarItemQualification WithIsDisabled(bool isDisabled) =>
            new TabBarItemQualification(TabId, IsSelected, isDisabled, RequireAuthorization);

        public TabBarItemQualification WithIsSelected(bool isSelected) =>
            new TabBarItemQualification(TabId, isSelected, IsDisabled, RequireAuthorization);

        public TabBarItemQualification WithRequireAuthorization(bool requireAuthorization) =>
            new TabBarItemQualification(TabId, IsSelected, IsDisabled, requireAuthorization);
    }
}
