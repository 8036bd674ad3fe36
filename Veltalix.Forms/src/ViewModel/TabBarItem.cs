/*
 * Describes one tab with an icon for each state, its own commands and an optional state
 * qualification. CurrentIcon derives the icon to show from that state. As a record, two items
 * compare equal when all their properties match, command references included.
 */
using System.Windows.Input;
using PropertyChanged;

namespace Veltalix.Forms.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public record TabBarItem
    {
        public string Id { get; set; }

        public string ItemName { get; set; }

        public string Icon { get; set; }

        public string IconSelected { get; set; }

        public string IconDisabled { get; set; }

        public string IconRequireAuthorization { get; set; }

        public TabBarItemQualification? Qualification { get; set; }

        public int Disposition { get; set; }

        public ICommand TabChangeCommand { get; set; }

        public ICommand TabDisabledClickCommand { get; set; }

        public ICommand TabRestrictedClickCommand { get; set; }

        /// <summary>
        /// Checks the states in a fixed priority order: authorization required, then disabled, then
        /// selected. A state whose icon is null or empty is passed over, so the next check runs.
        /// For example, when RequireAuthorization and IsSelected are both true, IsDisabled is false
        /// and IconRequireAuthorization is empty, IconSelected is returned.
        /// </summary>
        public string CurrentIcon
        {
            get
            {
                if (!Qualification.HasValue)
                {
                    return Icon;
                }

                if (Qualification.Value.RequireAuthorization && !string.IsNullOrEmpty(IconRequireAuthorization))
                {
                    return IconRequireAuthorization;
                }

                if (Qualification.Value.IsDisabled && !string.IsNullOrEmpty(IconDisabled))
                {
                    return IconDisabled;
                }

                if (Qualification.Value.IsSelected && !string.IsNullOrEmpty(IconSelected))
                {
                    return IconSelected;
                }

                // Reached when no flagged state has a usable icon.
                return Icon;
            }
        }
    }
}
