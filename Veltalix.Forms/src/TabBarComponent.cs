/*
 * Base for tab bars. Subclasses build a TabBarDefinition in CreateTabBar, and the component passes
 * it with the TabBarQualification to a TabBarPresenter. Initialize and Configure both store the
 * qualification. Configure then awaits CreateTabBar before configuring the presenter.
 * PresentInternal selects the first tab marked selected and not disabled. The public tab methods
 * forward to the presenter.
 */
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms.ViewModel;
using VueSharp;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class TabBarComponent : AbstractComponent<TabBarQualification, bool>
    {
        protected TabBarDefinition TabBarDefinition { get; set; }

        private TabBarQualification TabBarQualification { get; set; }

        protected TabBarComponent()
        {
        }

        protected override Presenter CreatePresenter()
        {
            var presenter = new TabBarPresenter();
            // The shared "TabBarStyle" resource is applied only when the application defines it;
            // otherwise the presenter keeps its default style.
            if (
                Application.Current.Resources.ContainsKey("TabBarStyle"))
            {
                presenter.Style = (Style)Application.Current.Resources["TabBarStyle"];
            }

            return presenter;
        }

        protected override async Task Configure(TabBarQualification state)
        {
            TabBarQualification = state;
            // CreateTabBar runs on every Configure, so the definition is rebuilt each time.
            TabBarDefinition = await CreateTabBar();

            (Presenter as TabBarPresenter)?.Configure(state, TabBarDefinition);
        }

        protected abstract Task<TabBarDefinition> CreateTabBar();

        protected override Task Initialize(TabBarQualification state)
        {
            TabBarQualification = state;

            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            // Projecting to a nullable lets FirstOrDefault return null rather than a default
            // struct when no item matches. For example, with A selected and disabled and B
            // selected, B is chosen.
            TabBarItemQualification? tabId = TabBarQualification.ItemQualifications
                .Where(q => q.IsSelected && !q.IsDisabled)
                .Select(q => (TabBarItemQualification?)q)
                .FirstOrDefault();
            // When no item qualifies, no tab is selected and the presenter keeps its current
            // state.
            if (tabId.HasValue)
            {
                SelectTab(tabId.Value.TabId);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Calls from here down go straight to the presenter; this one selects a tab without
        /// passing state.
        /// </summary>
        public void SelectTab(string tabId)
        {
            (Presenter as TabBarPresenter).SelectTab(tabId);
        }

        public void SelectTab<TState>(string tabId, TState state)
        {
            (Presenter as TabBarPresenter).SelectTab(tabId, state);
        }

        public void DisableTab(string tabId)
        {
            (Presenter as TabBarPresenter).DisableTab(tabId);
        }

        public void EnableTab(string tabId)
        {
            (Presenter as TabBarPresenter).EnableTab(tabId);
        }

        public void RestrictTab(string tabId)
        {
            (Presenter as TabBarPresenter).RestrictTab(tabId);
        }

        public void UnlockTab(string tabId)
        {
            (Presenter as TabBarPresenter).UnlockTab(tabId);
        }

        public void DisableCenterButton()
        {
            (Presenter as TabBarPresenter).DisableCenterButton();
        }

        public void EnableCenterButton()
        {
            (Presenter as TabBarPresenter).EnableCenterButton();
        }
    }
}
