/*
 * Attaches per-tab qualifications to tab items and, on a tab selection, runs the one command its
 * qualification calls for. The three predicates cover all cases without overlap. With no
 * qualification, or one neither disabled nor requiring authorization, TabChangeCommand runs. A tab
 * that is disabled but needs no authorization runs TabDisabledClickCommand. A tab that requires
 * authorization runs TabRestrictedClickCommand. A null command means nothing runs.
 */
using Veltalix.Forms.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace Veltalix.Forms.Extensions
{
    public static class TabBarExtensions
    {
        /// <summary>
        /// Same dispatch as the parameterless overload, but state is passed to the commands inside
        /// TabSelectEventArgs.
        /// </summary>
        public static void TryAndExecuteTabCommands<TState>(this TabBarItem tabBarItem, TState state)
        {
            var tabSelectArgs = new TabSelectEventArgs(tabBarItem.Id, state);

            if (CanExecuteTabChangeCommand(tabBarItem))
            {
                tabBarItem.TabChangeCommand?.Execute(tabSelectArgs);
            }

            if (CanExecuteTabDisabledClickCommand(tabBarItem))
            {
                tabBarItem.TabDisabledClickCommand?.Execute(tabSelectArgs);
            }

            if (CanExecuteTabRestrictedClickCommand(tabBarItem))
            {
                tabBarItem.TabRestrictedClickCommand?.Execute(tabSelectArgs);
            }
        }

        public static void TryAndExecuteTabCommands(this TabBarItem tabBarItem)
        {
            var tabSelectArgs = new TabSelectEventArgs(tabBarItem.Id);
            if (CanExecuteTabChangeCommand(tabBarItem))
            {
                tabBarItem.TabChangeCommand?.Execute(tabSelectArgs);
            }

            if (CanExecuteTabDisabledClickCommand(tabBarItem))
            {
                tabBarItem.TabDisabledClickCommand?.Execute(tabSelectArgs);
            }

            if (CanExecuteTabRestrictedClickCommand(tabBarItem))
            {
                tabBarItem.TabRestrictedClickCommand?.Execute(tabSelectArgs);
            }
        }

        private static bool CanExecuteTabChangeCommand(this TabBarItem tabBarItem)
        {
            // A tab with no qualification can always change. Otherwise it must be neither disabled
            // nor require authorization.
            return tabBarItem.Qualification.HasValue switch
            {
                false => true,
                _ => !tabBarItem.Qualification.Value.IsDisabled 
                    && !tabBarItem.Qualification.Value.RequireAuthorization,
            };
        }

        private static bool CanExecuteTabDisabledClickCommand(this TabBarItem tabBarItem)
        {
            return tabBarItem.Qualification.HasValue switch
            {
                false => false,
                _ => !tabBarItem.Qualification.Value.RequireAuthorization 
                    && tabBarItem.Qualification.Value.IsDisabled,
            };
        }

        /// <summary>
        /// RequireAuthorization wins over IsDisabled, so a tab that is both runs only the
        /// restricted command.
        /// </summary>
        private static bool CanExecuteTabRestrictedClickCommand(this TabBarItem tabBarItem)
        {
            return tabBarItem.Qualification.HasValue switch
            {
                false => false,
                _ => tabBarItem.Qualification.Value.RequireAuthorization,
            };
        }

        private static TabBarItem Qualify(this TabBarItem tab, IList<TabBarItemQualification> qualifications)
        {
            // The with expression copies the tab, so the original item keeps its Qualification. A
            // null qualifications list leaves the copy's Qualification null.
            var tabCopy = tab with { Qualification = qualifications?.FirstOrDefault(q => q.TabId == tab.Id) };
            return tabCopy;
        }

        /// <summary>
        /// Returns a new list of qualified copies in the same order as tabs.
        /// </summary>
        public static IList<TabBarItem> ApplyQualifications(this IList<TabBarItem> tabs, IList<TabBarItemQualification> qualifications)
        {
            return tabs.Select(tab => tab.Qualify(qualifications)).ToList();
        }
    }
}
