/*
 * A transactions screen that stacks an animatable header container, holding the balance box, over
 * a list of transaction cells, and swaps that container for a navigation bar as the list scrolls.
 * The host wires callbacks through Configure, feeds cells through AddTransactionsVMs, and drives
 * loading through Update(ControlState), Reset and DestroyShimmers. These calls start, stop or
 * destroy the shimmer placeholders held by the shared Context, which is also the BindingContext.
 * Scroll handling combines touch down and up flags with successive scroll offsets to decide when
 * to move the container.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Model.Core;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.ViewModel;
using NGettext;
using TalvoTia.Ux.HomePageControls;
using TalvoTia.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using ListView = MR.Gestures.ListView;

namespace TalvoTia.Ux {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TransactionsPresenter : AbsoluteLayout, VueSharp.Presenter, LocalizableElement {
    /// <summary>
    /// Height of the spacing row that CheckAndMakeSpacingRow places first in the list.
    /// </summary>
    const double ANIMATABLE_CONTAINER_HEIGHT = 278;
    /// <summary>
    /// Downward offset given to the shimmer layout's single child while the state is Loading.
    /// </summary>
    const int LIST_ANIMATION_RESERVED_AREA_HEIGHT = 289;

    /// <summary>
    /// Last ScrollY seen; while null, the first scroll event judges its direction against zero.
    /// </summary>
    double? _latestScrollY;
    /// <summary>
    /// Offset where the current run in one direction began; it is cleared on touch up and replaced
    /// when the direction flips, so deltaY measures travel within one run.
    /// </summary>
    double? _initialScrollY;
    ScrollDirection _latestScrollDirection = ScrollDirection.None;
    Func<Task> _OnScrollToListBottom;
    /// <summary>
    /// True between a touch down and the following touch up; the past-header animations run only
    /// while it is set.
    /// </summary>
    bool _IsUserInteractedList;
    Action _ActOnRetry;
    Context _OwnContext;

    public Func<Task> OnScrollToListBottom {
      get => _OnScrollToListBottom;
      set {
        if (object.Equals(_OnScrollToListBottom, value))
          return;
        _OnScrollToListBottom = value;
        OnPropertyChanged(nameof(OnScrollToListBottom));
      }
    }

    bool IsUserInteractedList {
      get => _IsUserInteractedList;
      set {
        if (_IsUserInteractedList == value)
          return;
        _IsUserInteractedList = value;
        OnPropertyChanged(nameof(IsUserInteractedList));
      }
    }

    Action ActOnRetry {
      get => _ActOnRetry;
      set {
        if (object.Equals(_ActOnRetry, value))
          return;
        _ActOnRetry = value;
        OnPropertyChanged(nameof(ActOnRetry));
      }
    }

    /// <summary>
    /// The same Context object seen as a ShimmerContext, which is why OwnContext's setter raises
    /// change notifications for both names.
    /// </summary>
    ShimmerContext OwnShimmerContext => OwnContext;

    public Context OwnContext {
      get => this._OwnContext;
      set {
        if (object.Equals(_OwnContext, value))
          return;
        _OwnContext = value;
        OnPropertyChanged(nameof(this.OwnShimmerContext));
        OnPropertyChanged(nameof(this.OwnContext));
      }
    }

    /// <summary>
    /// The Context must exist before it is bound and before BindRepeatLayout reads its state;
    /// ShimmerStates is assigned only when the binding result's first item is true.
    /// </summary>
    public TransactionsPresenter() {
      InitializeComponent();
      OwnContext = new Context();
      this.BindingContext = OwnContext;
      var shimmerBinding = TransactionsSquidView.BindRepeatLayout(OwnContext.CurrentState);
      if (shimmerBinding.Item1) OwnContext.ShimmerStates = shimmerBinding.Item2;
      ApplyShimmerTranslation();
    }

    /// <summary>
    /// Retry and bottom-of-list events silently do nothing until this supplies their callbacks.
    /// </summary>
    public void Configure(Func<Task> actOnChangeAccount, Func<Task> actOnScrollToListBottom, Action actOnRetry) {
      ActOnRetry = actOnRetry;
      BalanceBox.Configure(actOnChangeAccount);
      OnScrollToListBottom = actOnScrollToListBottom;
    }

    public void Initialize(string userPlanName) {
      TransactionsNavBar.Subtitle = userPlanName;
    }

    public void Update(Decimal amount, String planName, bool hasCampaign, String accountCampaignName, DateTime expirationDate, bool changeAccountIsEnabled, AccountBalanceBox.Type type = AccountBalanceBox.Type.Home) {
      BalanceBox.Initialize(amount, planName, hasCampaign, accountCampaignName, expirationDate, changeAccountIsEnabled, type);
    }

    public void UpdateBalanceState(ControlState state) {
      BalanceBox.Update(state);
    }

    /// <summary>
    /// The spacing row is checked first so that it stays ahead of the incoming cells.
    /// </summary>
    public void AddTransactionsVMs(System.Collections.Generic.IEnumerable<DisplayTransactionCell> vms) {
      CheckAndMakeSpacingRow();
      OwnContext.AddTransactionsVMs(vms);
    }

    /// <summary>
    /// Marshals onto the main thread because it changes bound state and view translation; it forces
    /// Success whatever the prior state, so ApplyShimmerTranslation moves the shimmer child back to
    /// 0.
    /// </summary>
    public void DestroyShimmers() {
      MainThread.BeginInvokeOnMainThread(() => {
        OwnContext.IsLoading = false;
        OwnShimmerContext.DestroyAll();
        OwnContext.CurrentState = State.Success;
        ApplyShimmerTranslation();
      });
    }

    /// <summary>
    /// Idle destroys the shimmers, Done only pauses them and Loading restarts them; any other value
    /// changes only CurrentState, and none of these branches re-applies the shimmer translation.
    /// </summary>
    public void Update(ControlState state) {
      switch (state) {
        case ControlState.Idle:
          DestroyLoading();
          break;
        case ControlState.Done:
          StopLoading();
          break;
        case ControlState.Loading:
          ResumeLoading();
          break;
      }
      OwnContext.CurrentState = state.ToSquidState();
    }

    internal void StopLoading() {
      OwnShimmerContext?.StopAll();
      OwnContext.IsLoading = false;
    }

    internal void ResumeLoading() {
      OwnShimmerContext?.StartAll();
      OwnContext.IsLoading = true;
    }

    /// <summary>
    /// Stops the shimmers before destroying them, then runs the context's DisposeCommand if one is
    /// set.
    /// </summary>
    internal void DestroyLoading() {
      StopLoading();
      OwnShimmerContext?.DestroyAll();
      OwnContext.DisposeCommand?.Execute(null);
    }

    /// <summary>
    /// CurrentState is set to Loading before ApplyShimmerTranslation, so the shimmer child shifts
    /// down by LIST_ANIMATION_RESERVED_AREA_HEIGHT; the loader and both footers are hidden again.
    /// </summary>
    public void Reset() {
      MainThread.BeginInvokeOnMainThread(() => {
        OwnContext.IsLoading = true;
        OwnContext.CurrentState = State.Loading;
        OwnShimmerContext.StartAll();
        ApplyShimmerTranslation();
        OwnContext.Reset();
        HideListLoader();
        HideEndOfResultsFooter();
        HideLoadErrorFooter();
      });
    }

    public void Update() {

    }

    public void ShowListLoader() {
      Loader.IsRunning = true;
      Loader.IsVisible = true;
    }

    public void HideListLoader() {
      Loader.IsRunning = false;
      Loader.IsVisible = false;
    }

    public void ShowEndOfResultsFooter() {
      EndOfResultsFooter.IsVisible = true;
    }

    public void HideEndOfResultsFooter() {
      EndOfResultsFooter.IsVisible = false;
    }

    public void ShowLoadErrorFooter() {
      LoadErrorContainer.IsVisible = true;
    }

    public void HideLoadErrorFooter() {
      LoadErrorContainer.IsVisible = false;
    }

    /// <summary>
    /// Returns -1 for an empty list, which no item index can match.
    /// </summary>
    int GetLastIndex() {
      return OwnContext.CellsVMs.Count - 1;
    }

    public void ApplyLocalization(ICatalog catalog) {
      HeaderLabel.Text = catalog.GetString("Movimenti");
      EndOfResultsFooter.Text = catalog.GetString("Non hai altri movimenti da visualizzare");
      RetryLabel.Text = catalog.GetString("Riprova");
      LoadErrorLabel.Text = catalog.GetString("Si è verificato un errore.");
      BalanceBox.ApplyLocalization(catalog);
      TransactionsNavBar.Title = catalog.GetString("Movimenti");
    }

    void HandleRetryTapped(object sender, System.EventArgs e) {
      if (ActOnRetry != null) ActOnRetry();
    }

    /// <summary>
    /// CellsVMs includes the spacing row, so with one spacing row and 20 cells lastIndex is 20, the
    /// last real cell.
    /// </summary>
    void TransactionsList_ItemAppearing(object sender, ItemVisibilityEventArgs e) {
      var lastIndex = GetLastIndex();
      if (e.ItemIndex == lastIndex) {
        if (OnScrollToListBottom != null) OnScrollToListBottom();
      }
    }

    /// <summary>
    /// Clearing the start offset makes the next scroll begin a fresh delta.
    /// </summary>
    void HandleListUp(object sender, MR.Gestures.DownUpEventArgs e) {
      IsUserInteractedList = false;
      _initialScrollY = null;
    }

    void HandleListDown(object sender, MR.Gestures.DownUpEventArgs e) {
      IsUserInteractedList = true;
    }

    void HandleListScrolled(object sender, ScrolledEventArgs e) {
      var scrollY = e.ScrollY;
      ScrollDirection scrollDirection;

      // The direction comes from comparison with the previous offset, or with zero on the first
      // event.
      if (_latestScrollY.HasValue)
        scrollDirection = scrollY > _latestScrollY ? ScrollDirection.Down : scrollY < _latestScrollY ? ScrollDirection.Up : ScrollDirection.None;
      else
        scrollDirection = scrollY > 0 ? ScrollDirection.Down : scrollY < 0 ? ScrollDirection.Up : ScrollDirection.None;

      // Example: the user starts scrolling up at 900 and reaches 700, so the run starts at 900 and
      // deltaY is 200, above the 150 reveal threshold.
      if (_initialScrollY == null || scrollDirection != _latestScrollDirection) {
        _initialScrollY = scrollY;
      }

      var deltaY = scrollY - _initialScrollY.Value;
      if (deltaY < 0) deltaY = -deltaY;

      _latestScrollY = scrollY;
      _latestScrollDirection = scrollDirection;

      // Inside the container's height, scrolling down makes the container follow the offset one to
      // one. Scrolling up pulls it back only when it sits further out than the offset: at scrollY
      // 100 with TranslationY -278, it becomes -100.
      if (scrollY > 0) {
        if (scrollY < AnimatableContainer.Height + 1) {
          if (scrollDirection == ScrollDirection.Down || (scrollDirection == ScrollDirection.Up && AnimatableContainer.TranslationY < -scrollY)) {
            AnimatableContainer.TranslationY = -scrollY;
          }
        }
        else {
          // Beyond the container's height, only scrolling driven by touch animates.
          if (!IsUserInteractedList) return;
          switch (scrollDirection) {
            case ScrollDirection.Up:
              // The container is revealed only after more than 150 units of upward travel in one
              // run, and the nav bar is hidden at the same moment.
              if (AnimatableContainer.TranslationY < 0 && deltaY > 150) {
                TransactionsNavBar.IsVisible = false;
                AnimatableContainer.TranslateTo(0, 0, 100);
              }
              break;
            case ScrollDirection.Down:
              // The IsVisible check lets this run once per hide: the container slides away, and
              // the nav bar fades in from zero opacity after a 50 ms delay.
              if (scrollY > AnimatableContainer.Height && !TransactionsNavBar.IsVisible) {
                TransactionsNavBar.Opacity = 0;
                TransactionsNavBar.IsVisible = true;
                MainThread.InvokeOnMainThreadAsync(async () => {
                  AnimatableContainer.TranslateTo(0, -AnimatableContainer.Height, 100);
                  await Task.Delay(50);
                  TransactionsNavBar.FadeTo(1, 75);
                });
              }
              break;
          }
        }
      }
      else {
        // At or above the top, the container snaps home and the nav bar goes away.
        AnimatableContainer.TranslationY = 0;
        TransactionsNavBar.IsVisible = false;
      }
    }

    /// <summary>
    /// Keeps at most one spacing row, always at index 0; it does nothing while the context or its
    /// list is null.
    /// </summary>
    public void CheckAndMakeSpacingRow() {
      if (OwnContext == null)
        return;
      if (OwnContext.CellsVMs == null)
        return;
      var isExistSpacingRow = OwnContext.CellsVMs.Any(item => item is DisplaySpacingRow);
      if (isExistSpacingRow)
        return;
      var spacingRow = new DisplaySpacingRow();
      spacingRow.Height = ANIMATABLE_CONTAINER_HEIGHT;
      if (OwnContext.CellsVMs.Count == 0) {
        OwnContext.CellsVMs.Add(spacingRow);
        return;
      }
      OwnContext.CellsVMs.Insert(0, spacingRow);
    }

    /// <summary>
    /// Only acts when the layout has exactly one child and a Loading state view with a positive
    /// repeat count and a repeat template.
    /// </summary>
    void ApplyShimmerTranslation() {
      var states = StateLayout.GetStateViews(TransactionsSquidView);
      var isRepeatLayoutPresent = states != null && states.Any(v => v.StateKey == State.Loading && v.RepeatCount > 0 && v.RepeatTemplate != null);

      var layout = TransactionsSquidView;
      if (layout != null && layout.Children.Count == 1 && isRepeatLayoutPresent) {
        if (OwnContext.CurrentState == State.Loading) {
          layout.Children[0].TranslationY = LIST_ANIMATION_RESERVED_AREA_HEIGHT;
        }
        else {
          layout.Children[0].TranslationY = 0;
        }
      }
    }

    /// <summary>
    /// Re-checking on each size allocation adds the spacing row even before any cells arrive.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height) {
      base.OnSizeAllocated(width, height);
      CheckAndMakeSpacingRow();
    }

  }
}
