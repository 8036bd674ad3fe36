/*
 * Describes a tab bar: its items, three commands that take a TabSelectEventArgs for tab changes,
 * disabled clicks and restricted clicks, and an optional center button with its own title, icon,
 * enabled flag and command. Setters raise change notifications through Fody weaving.
 */
using System.Collections.Generic;
using System.Windows.Input;
using PropertyChanged;
using Xamarin.Forms;

namespace Veltalix.Forms.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class TabBarDefinition
    {
        public IList<TabBarItem> Items { get; set; }

        public Command<TabSelectEventArgs> TabChangeCommand { get; set; }

        public Command<TabSelectEventArgs> TabDisabledClickCommand { get; set; }

        public Command<TabSelectEventArgs> TabRestrictedClickCommand { get; set; }

        public bool HasCenterButton { get; set; }

        public bool CenterButtonIsEnabled { get; set; }

        public string CenterButtonTitle { get; set; }

        public string CenterButtonIcon { get; set; }

        public ICommand CenterButtonCommand { get; set; }
    }
}
