/*
 * Renders a tab bar: a grid of tab cells laid out around an optional center button, over a
 * background view. Configure copies a TabBarDefinition into the private OwnContext, applies
 * qualifications to the items and calls Recalc to rebuild the grid. Taps on a cell go through the
 * presenter's own handlers, which update the qualifications and then forward to the commands the
 * caller supplied. Column layout is recomputed when the center button reports its size. A cached
 * DispositionConfiguration skips rebuilding the columns when neither the column count nor the
 * center-button flag has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms.Core;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VueSharp;

namespace Veltalix.Forms
{
    public partial class TabBarPresenter : AbsoluteLayout, VueSharp.Presenter, IDisposable
    {
        /// <summary>
        /// Builds the background's center-button cutout when a button is allocated, or passes null
        /// otherwise. The width and height come from the arguments, but the radius and vertical
        /// shift are read again from TabBarButton, falling back to 0 when it is null.
        /// </summary>
        protected virtual void UpdateBackgroundOnButtonStateChanged(bool centerButtonAllocated, double buttonWidth = -1, double buttonHeight = -1, double buttonRadius = -1, double buttonShiftY = -1)
        {
            if (centerButtonAllocated)
            {
                var buttonDefinition = new TabBarBackgroundPresenter.CenterButtonDefinition
                {
                    ButtonWidth = buttonWidth,
                    ButtonHeight = buttonHeight,
                    ButtonRadius = TabBarButton != null ? TabBarButton.CornerRadius : 0,
                    ButtonShiftY = TabBarButton != null ? TabBarButton.ButtonShiftY : 0,
                };

                UpdateTabBarBackground(buttonDefinition);
            }
            else
            {
                UpdateTabBarBackground(null);
            }
        }

        /// <summary>
        /// Defaults to 60. A change resizes GridPlaceholder to the new height and makes the
        /// background 5 units taller, so 60 gives a background of 65. The background is skipped
        /// while it is still null.
        /// </summary>
        public static BindableProperty TabBarHeightProperty = BindableProperty.Create(nameof(TabBarHeight), typeof(double), typeof(TabBarPresenter), 60.0,
            propertyChanged: (bindable, old, newVal) =>
            {
                if (bindable is TabBarPresenter presenter)
                {
                    presenter.GridPlaceholder.HeightRequest = (double)newVal;
                    if (presenter.TabBarBackground != null)
                    {
                        presenter.TabBarBackground.HeightRequest = (double)newVal + 5;
                    }
                }
            });

        /// <summary>
        /// Holds the items and center-button settings; the constructor sets it and uses it as
        /// BindingContext.
        /// </summary>
        Veltalix.Forms.ViewModel.TabBarDefinition _ownContext = null;
        /// <summary>
        /// Created lazily by Recalc and reused across rebuilds; only its children and columns are
        /// replaced.
        /// </summary>
        Grid _tabsGrid = null;
        View _tabBarBackground = null;
        /// <summary>
        /// The last layout that CreateTabBarColumnDefinitions applied. It stays null until the
        /// first build.
        /// </summary>
        DispositionConfiguration? _dispositionConfiguration;

        Veltalix.Forms.ViewModel.TabBarDefinition OwnContext
        {
            get => _ownContext;
            // The derived properties below all read from this context, so replacing it raises
            // change notifications for each of them. Setting the same instance does nothing.
            set
            {
                if (Equals(_ownContext, value))
                {
                    return;
                }

                _ownContext = value;
                OnPropertyChanged(nameof(CenterButtonDisposition));
                OnPropertyChanged(nameof(CenterButtonIsVisible));
                OnPropertyChanged(nameof(SelectedTabItem));
                OnPropertyChanged(nameof(SelectedTabItemIndex));
                OnPropertyChanged(nameof(TabsCount));
                OnPropertyChanged(nameof(OwnContext));
            }
        }

        protected Layout TabsContainer => GridPlaceholder;
        /// <summary>
        /// A snapshot list of the grid's current children, or null before Recalc has created the
        /// grid.
        /// </summary>
        protected IEnumerable<View> Tabs => _tabsGrid?.Children?.ToList();

        public double TabBarHeight
        {
            get => (double)GetValue(TabBarHeightProperty);
            // The early return skips SetValue and the notification when the value is unchanged.
            set
            {
                if (TabBarHeight == value)
                {
                    return;
                }

                SetValue(TabBarHeightProperty, value);
                OnPropertyChanged(nameof(TabBarHeight));
            }
        }

        /// <summary>
        /// The column index reserved for the center button: half the item count when that count is
        /// even, else -1. With 4 items it returns 2, so tabs sit in columns 0, 1, 3 and 4. With
        /// null items and a center button requested, it returns -1.
        /// </summary>
        int CenterButtonDisposition
        {
            get
            {
                if (OwnContext.Items == null && OwnContext.HasCenterButton)
                {
                    return -1;
                }

                if (OwnContext.Items.Count % 2 != 0)
                {
                    return -1;
                }

                return OwnContext.Items.Count / 2;
            }
        }

        /// <summary>
        /// True only for an even item count, which is the only case where the button can sit
        /// between two equal halves.
        /// </summary>
        bool CenterButtonIsVisible
        {
            get
            {
                if (OwnContext.Items == null && OwnContext.HasCenterButton)
                {
                    return false;
                }

                return OwnContext.Items.Count % 2 == 0;
            }
        }

        View TabBarBackground
        {
            get => _tabBarBackground;
            set
            {
                if (Equals(_tabBarBackground, value))
                {
                    return;
                }

                _tabBarBackground = value;
                OnPropertyChanged(nameof(TabBarBackground));
            }
        }

        /// <summary>
        /// The first item whose qualification is present and marked selected, or null.
        /// </summary>
        protected TabBarItem SelectedTabItem => OwnContext.Items?.FirstOrDefault(tab => tab.Qualification != null && tab.Qualification.Value.IsSelected);
        protected int SelectedTabItemIndex => SelectedTabItem != null && OwnContext.Items != null ? OwnContext.Items.IndexOf(SelectedTabItem) : -1;
        /// <summary>
        /// -1 signals that no items are set, which differs from 0 for an empty list.
        /// </summary>
        protected int TabsCount => OwnContext.Items != null ? OwnContext.Items.Count() : -1;

        public TabBarPresenter()
        {
            // InitializeComponent must run first because the rest of the constructor uses
            // GridPlaceholder and TabBarButton from the XAML.
            InitializeComponent();

            ActuateTabBarBackground();

            // The context is created before it becomes the BindingContext, so bindings never see a
            // null context.
            OwnContext = new Veltalix.Forms.ViewModel.TabBarDefinition();
            BindingContext = OwnContext;

            // Lifts the tabs above the bottom safe-area inset when the application resources
            // define one; without that key the margin is 0.
            var safeArea = Application.Current.Resources.ContainsKey("SafeAreaInsetBottom") ? (double)Application.Current.Resources["SafeAreaInsetBottom"] : 0;
            GridPlaceholder.Margin = new Thickness(0, 0, 0, safeArea);
        }

        /// <summary>
        /// Disposes the background only if that view implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            (TabBarBackground as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Overridable factory for one tab cell. It applies the application-wide "TabStyle" when
        /// that resource exists. Recalc adds the result only if it is a View.
        /// </summary>
        protected virtual TabPresenter CreateGridCell()
        {
            var cell = new TabBarItemPresenter();

            if (Application.Current.Resources.ContainsKey("TabStyle"))
            {
                cell.Style = (Style)Application.Current.Resources["TabStyle"];
            }

            return cell;
        }
        
        protected virtual View CreateTabBarBackground()
        {
            return new TabBarBackgroundPresenter();
        }

        /// <summary>
        /// Copies the center-button settings and commands from the definition, then builds a new
        /// ObservableCollection from the qualified items. The button's size callback is registered
        /// before Recalc so later size changes can relayout the columns. Items must be set before
        /// Recalc, because Recalc reads them for visibility and placement.
        /// </summary>
        public void Configure(TabBarQualification qualification, TabBarDefinition definition)
        {
            OwnContext.HasCenterButton = definition.HasCenterButton;
            OwnContext.CenterButtonIsEnabled = definition.CenterButtonIsEnabled;
            OwnContext.CenterButtonTitle = definition.CenterButtonTitle;
            OwnContext.CenterButtonIcon = definition.CenterButtonIcon;
            OwnContext.CenterButtonCommand = definition.CenterButtonCommand;
            
            var items = definition.Items.ApplyQualifications(qualification.ItemQualifications);

            OwnContext.Items = new System.Collections.ObjectModel.ObservableCollection<TabBarItem>(items);
            OwnContext.TabChangeCommand = definition.TabChangeCommand;
            OwnContext.TabDisabledClickCommand = definition.TabDisabledClickCommand;
            OwnContext.TabRestrictedClickCommand = definition.TabRestrictedClickCommand;

            TabBarButton.Configure(HandleButtonSizeAllocated);

            Recalc();
        }

        /// <summary>
        /// Runs the commands of the first tab with a matching Id. An unknown Id changes nothing,
        /// but every cell still refreshes its visual state.
        /// </summary>
        public void SelectTab(string tabId)
        {
            var tab = OwnContext.Items.FirstOrDefault(item => item.Id == tabId);
            if (tab != null)
            {
                tab.TryAndExecuteTabCommands();
            }

            UpdateTabsVisualState();
        }
        
        /// <summary>
        /// Same lookup as SelectTab(string), but passes the caller's state to the tab commands.
        /// </summary>
        public void SelectTab<TState>(string tabId, TState state)
        {
            var tab = OwnContext.Items.FirstOrDefault(item => item.Id == tabId);
            if (tab != null)
            {
                tab.TryAndExecuteTabCommands(state);
            }

            UpdateTabsVisualState();
        }

        /// <summary>
        /// ToList forces the lazy Select to run so its side effects happen. Every item with the Id
        /// is changed, while items without a qualification are left as they are. Cells only reflect
        /// the change after UpdateTabsVisualState.
        /// </summary>
        public void DisableTab(string tabId)
        {
            OwnContext.Items.Select(item =>
            {
                if (item.Id == tabId)
                {
                    if (item.Qualification.HasValue)
                    {
                        item.Qualification = item.Qualification.Value.WithIsDisabled(true);
                    }
                }

                return item;
            }).ToList();

            UpdateTabsVisualState();
        }

        /// <summary>
        /// Mirror of DisableTab; it clears the disabled flag on matching qualified items.
        /// </summary>
        public void EnableTab(string tabId)
        {
            OwnContext.Items.Select(item =>
            {
                if (item.Id == tabId)
                {
                    if (item.Qualification.HasValue)
                    {
                        item.Qualification = item.Qualification.Value.WithIsDisabled(false);
                    }
                }

                return item;
            }).ToList();

            UpdateTabsVisualState();
        }

        /// <summary>
        /// Marks matching qualified items as requiring authorization, using the same forced Select
        /// as DisableTab.
        /// </summary>
        public void RestrictTab(string tabId)
        {
            OwnContext.Items.Select(item =>
            {
                if (item.Id == tabId)
                {
                    if (item.Qualification.HasValue)
                    {
                        item.Qualification = item.Qualification.Value.WithRequireAuthorization(true);
                    }
                }

                return item;
            }).ToList();

            UpdateTabsVisualState();
        }

        /// <summary>
        /// Clears the authorization requirement on matching qualified items.
        /// </summary>
        public void UnlockTab(string tabId)
        {
            OwnContext.Items.Select(item =>
            {
                if (item.Id == tabId)
                {
                    if (item.Qualification.HasValue)
                    {
                        item.Qualification = item.Qualification.Value.WithRequireAuthorization(false);
                    }
                }

                return item;
            }).ToList();

            UpdateTabsVisualState();
        }

        /// <summary>
        /// The context flag changes at once, while the control itself is updated later through a
        /// queued main-thread call.
        /// </summary>
        public void DisableCenterButton()
        {
            OwnContext.CenterButtonIsEnabled = false;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                TabBarButton.IsEnabled = false;
            });
        }

        public void EnableCenterButton()
        {
            OwnContext.CenterButtonIsEnabled = true;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                TabBarButton.IsEnabled = true;
            });
        }

        /// <summary>
        /// Rebuilds every tab cell from the current items. The column definitions are set before
        /// the cells are added so each cell's column index exists. The grid is attached to the
        /// placeholder only once, stretched over it with proportional bounds.
        /// </summary>
        void Recalc()
        {
            if (_tabsGrid == null)
            {
                _tabsGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            }

            _tabsGrid.Children.Clear();

            if (OwnContext.Items != null)
            {
                // The button is shown only when the item count is even, whatever HasCenterButton
                // says.
                TabBarButton.IsVisible = CenterButtonIsVisible;
                TabBarButton.IsEnabled = OwnContext.CenterButtonIsEnabled;

                UpdateTabBarDisposition();

                OwnContext.Items.Select((tab, index) =>
                {
                    // Shifts tabs at or after the center index one column right to leave a gap for
                    // the button. For 4 items with the button shown, indexes 0, 1, 2, 3 map to
                    // columns 0, 1, 3, 4. Otherwise the column equals the index.
                    tab.Disposition = OwnContext.HasCenterButton && CenterButtonIsVisible && CenterButtonDisposition > 0 ? index < CenterButtonDisposition ? index : index + 1 : index;
                    // Each tab's commands are replaced so that taps reach this presenter first and
                    // then the caller's commands.
                    tab.TabChangeCommand = new Command<TabSelectEventArgs>(OnTabChangeCommand);
                    tab.TabDisabledClickCommand = new Command<TabSelectEventArgs>(OnTabDisabledClickCommand);
                    tab.TabRestrictedClickCommand = new Command<TabSelectEventArgs>(OnTabRestrictedClickCommand);

                    if (CreateGridCell() is View tabPresenter)
                    {
                        tabPresenter.BindingContext = tab;

                        _tabsGrid.Children.Add(tabPresenter, tab.Disposition, 0);
                    }

                    return tab;
                }).ToList();

                UpdateTabsVisualState();
            }

            if (!GridPlaceholder.Children.Contains(_tabsGrid))
            {
                AbsoluteLayout.SetLayoutBounds(_tabsGrid, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(_tabsGrid, AbsoluteLayoutFlags.All);

                GridPlaceholder.Children.Add(_tabsGrid);
            }
        }

        /// <summary>
        /// Marks only the tab whose Id matches as selected and deselects the rest, skipping tabs
        /// without a qualification.
        /// </summary>
        void OnTabChangeCommand(TabSelectEventArgs e)
        {
            OwnContext.Items.Select(tab =>
            {
                var isSelected = tab.Id == e.TabId;
                if (tab.Qualification.HasValue)
                {
                    tab.Qualification = tab.Qualification.Value.WithIsSelected(isSelected);
                }

                return tab;
            }).ToList();

            // Visual state and columns are refreshed on the main thread first. The caller's
            // command runs only after a 100 ms delay, so the new selection is already shown when
            // it runs.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                UpdateTabsVisualState();
                UpdateTabBarDisposition();

                await Task.Delay(100);

                OwnContext.TabChangeCommand?.Execute(e);
            });
        }

        void OnTabDisabledClickCommand(TabSelectEventArgs e)
        {
            OwnContext.TabDisabledClickCommand?.Execute(e);
        }

        void OnTabRestrictedClickCommand(TabSelectEventArgs e)
        {
            OwnContext.TabRestrictedClickCommand?.Execute(e);
        }

        /// <summary>
        /// A width of -1 is ignored. Otherwise the columns are rebuilt, since the center column's
        /// width depends on the button's width, and the background then gets a cutout or none.
        /// </summary>
        void HandleButtonSizeAllocated(double width, double height)
        {
            if (width != -1)
            {
                UpdateTabBarDisposition();

                if (OwnContext.HasCenterButton && CenterButtonIsVisible)
                {
                    var buttonRadius = TabBarButton != null ? TabBarButton.CornerRadius : 0;
                    var buttonShiftY = TabBarButton != null ? TabBarButton.ButtonShiftY : 0;

                    UpdateBackgroundOnButtonStateChanged(true, width, height, buttonRadius, buttonShiftY);
                }
                else
                {
                    UpdateBackgroundOnButtonStateChanged(false);
                }
            }
        }

        /// <summary>
        /// Does nothing before Recalc has created the grid, or when the layout has not changed
        /// since the last build.
        /// </summary>
        void UpdateTabBarDisposition()
        {
            if (_tabsGrid != null)
            {
                if (CanUpdateTabBarColumnDefinitions())
                {
                    _tabsGrid.ColumnDefinitions = CreateTabBarColumnDefinitions();
                }
            }
        }

        /// <summary>
        /// Always true before the first build. After that it rebuilds only when the column count or
        /// the center-button flag differs from the last applied values. The count uses the same
        /// rule as CreateTabBarColumnDefinitions, so the two must stay in step.
        /// </summary>
        protected virtual bool CanUpdateTabBarColumnDefinitions()
        {
            if (!LatestDispositionConfiguration.HasValue)
            {
                return true;
            }

            // The center column is counted only once the button has a real width. Before its first
            // layout, the tabs fill the full width.
            var mustConsiderCenterButton = OwnContext.HasCenterButton && CenterButtonIsVisible && CenterButtonDisposition > 0 && TabBarButton.Width > 0;
            var tabBarItems = OwnContext.Items != null ? OwnContext.Items.Count : 0;
            if (tabBarItems > 0)
            {
                if (mustConsiderCenterButton)
                {
                    tabBarItems += 1;
                }
            }

            var currentDisposition = new DispositionConfiguration(tabBarItems, mustConsiderCenterButton);
            return !LatestDispositionConfiguration.Value.IsSemanticallyEquals(currentDisposition);
        }

        /// <summary>
        /// Raises a change notification only when the stored value actually differs.
        /// </summary>
        DispositionConfiguration? LatestDispositionConfiguration
        {
            get => _dispositionConfiguration;
            set
            {
                if (Nullable.Equals(LatestDispositionConfiguration, value))
                {
                    return;
                }

                _dispositionConfiguration = value;
                OnPropertyChanged(nameof(LatestDispositionConfiguration));
            }
        }

        /// <summary>
        /// Captures the two inputs that decide the column layout, which lets
        /// CanUpdateTabBarColumnDefinitions detect when the columns need no rebuild.
        /// </summary>
        internal readonly struct DispositionConfiguration
        {
            public int Columns { get; }
            public bool MustConsiderCenterButton { get; }

            public DispositionConfiguration(int columns, bool mustConsiderCenterButton)
            {
                Columns = columns;
                MustConsiderCenterButton = mustConsiderCenterButton;
            }

            public bool IsSemanticallyEquals(DispositionConfiguration dispositionConfiguration)
            {
                return dispositionConfiguration.Columns == Columns && dispositionConfiguration.MustConsiderCenterButton == MustConsiderCenterButton;
            }
        }

        /// <summary>
        /// Builds one star-width column per tab, plus a fixed-width column for the center button
        /// when it counts. For example, 4 tabs and a 70-wide button give star, star, 63, star,
        /// star. With no items, it returns an empty collection.
        /// </summary>
        protected virtual ColumnDefinitionCollection CreateTabBarColumnDefinitions()
        {
            var columnDefinition = new ColumnDefinitionCollection();

            var mustConsiderCenterButton = OwnContext.HasCenterButton && CenterButtonIsVisible && CenterButtonDisposition > 0 && TabBarButton.Width > 0;
            var tabBarItems = OwnContext.Items != null ? OwnContext.Items.Count : 0;
            if (tabBarItems > 0)
            {
                if (mustConsiderCenterButton)
                {
                    tabBarItems += 1;
                }

                for (var index = 0; index < tabBarItems; index++)
                {
                    var colWidth = GridLength.Star;
                    if (OwnContext.HasCenterButton && CenterButtonIsVisible && CenterButtonDisposition > 0 && index == CenterButtonDisposition)
                    {
                        if (TabBarButton.Width > 0)
                        {
                            // The center column is 90% of the button's width.
                            colWidth = TabBarButton.Width * 0.9;
                        }
                    }

                    columnDefinition.Add(new ColumnDefinition
                    {
                        Width = colWidth
                    });
                }
            }

            // Records what was built so the next CanUpdateTabBarColumnDefinitions call can compare
            // against it.
            LatestDispositionConfiguration = new DispositionConfiguration(tabBarItems, mustConsiderCenterButton);

            return columnDefinition;
        }

        /// <summary>
        /// Only a TabBarBackgroundPresenter receives the update, with the current bar height and
        /// the cutout definition, which may be null. A custom background from
        /// CreateTabBarBackground is left untouched.
        /// </summary>
        void UpdateTabBarBackground(TabBarBackgroundPresenter.CenterButtonDefinition buttonDefinition)
        {
            if (TabBarBackground is TabBarBackgroundPresenter presenter)
            {
                presenter.Update(TabBarHeight, buttonDefinition);
            }
        }

        /// <summary>
        /// Asks each child that is a TabPresenter to refresh itself from its bound tab; ToList
        /// forces the lazy Select to run.
        /// </summary>
        void UpdateTabsVisualState()
        {
            _tabsGrid?.Children?.Select(tabPresenter =>
            {
                (tabPresenter as TabPresenter)?.UpdateVisualState();
                return tabPresenter;
            }).ToList();
        }
    }
}
