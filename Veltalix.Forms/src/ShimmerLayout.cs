using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace Veltalix.Forms
{
    /// <summary>
    /// A placeholder drawn while content loads: its children (except NonShimmerBox) are the shapes
    /// painted with the moving gradient. When loading stops the shapes are hidden; Dispose (through
    /// DisposeCommand) stops it for good.
    /// </summary>
    public class ShimmerLayout : AbsoluteLayout
    {
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(ShimmerLayout), true,
            propertyChanged: (bindable, oldValue, newValue) => ((ShimmerLayout)bindable).Reload(null));

        public static readonly BindableProperty ForegroundGradientColorProperty = BindableProperty.Create(nameof(ForegroundGradientColor), typeof(Color), typeof(ShimmerLayout), Color.White);

        public static readonly BindableProperty BackgroundGradientColorProperty = BindableProperty.Create(nameof(BackgroundGradientColor), typeof(Color), typeof(ShimmerLayout), Color.LightGray,
            propertyChanged: (bindable, oldValue, newValue) => ((ShimmerLayout)bindable).Reload(null));

        public static readonly BindableProperty AngleProperty = BindableProperty.Create(nameof(Angle), typeof(double), typeof(ShimmerLayout), 0.0);

        public static readonly BindableProperty GradientSizeProperty = BindableProperty.Create(nameof(GradientSize), typeof(double), typeof(ShimmerLayout), 0.2);

        public static readonly BindableProperty DisposeCommandProperty = BindableProperty.Create(nameof(DisposeCommand), typeof(Command), typeof(ShimmerLayout), null, BindingMode.OneWayToSource);

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public Color ForegroundGradientColor
        {
            get => (Color)GetValue(ForegroundGradientColorProperty);
            set => SetValue(ForegroundGradientColorProperty, value);
        }

        public Color BackgroundGradientColor
        {
            get => (Color)GetValue(BackgroundGradientColorProperty);
            set => SetValue(BackgroundGradientColorProperty, value);
        }

        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public double GradientSize
        {
            get => (double)GetValue(GradientSizeProperty);
            set => SetValue(GradientSizeProperty, value);
        }

        public Command DisposeCommand
        {
            get => (Command)GetValue(DisposeCommandProperty);
            set => SetValue(DisposeCommandProperty, value);
        }

        public ShimmerLayout()
        {
            DisposeCommand = new Command(() => IsLoading = false);
            ChildAdded += (sender, e) => Reload(null);
        }

        /// <summary>
        /// Paints the shapes again, after the view's children or sizes changed.
        /// </summary>
        public void Reload(View view)
        {
            foreach (var shape in Children.OfType<BoxView>().Where(child => !(child is NonShimmerBox)))
            {
                shape.Color = BackgroundGradientColor;
                shape.IsVisible = IsLoading;
            }
        }
    }

    /// <summary>
    /// A box inside a ShimmerLayout that is drawn as it is, not as a loading shape.
    /// </summary>
    public class NonShimmerBox : BoxView
    {
    }

    /// <summary>
    /// The state of one repeated placeholder of a StateLayout.
    /// </summary>
    public class ShimmerState : System.ComponentModel.INotifyPropertyChanged
    {
        private bool isLoading;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Command DisposeCommand { get; set; }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value) return;
                isLoading = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsLoading)));
            }
        }

        public ShimmerState(bool isLoading)
        {
            IsLoading = isLoading;
        }
    }

    /// <summary>
    /// The placeholders of a page, started, stopped and disposed together.
    /// </summary>
    public interface ShimmerContext
    {
        ObservableCollection<ShimmerState> ShimmerStates { get; }

        void StartAll()
        {
            foreach (var state in ShimmerStates) state.IsLoading = true;
        }

        void StopAll()
        {
            foreach (var state in ShimmerStates) state.IsLoading = false;
        }

        void DestroyAll()
        {
            foreach (var state in ShimmerStates)
            {
                state.IsLoading = false;
                state.DisposeCommand?.Execute(null);
            }
        }
    }

    public static class ShimmerStateLayoutExtensions
    {
        /// <summary>
        /// One ShimmerState for each placeholder that the layout's view for the state repeats,
        /// loading when that state is Loading. False when that view repeats nothing.
        /// </summary>
        public static (bool, ObservableCollection<ShimmerState>) BindRepeatLayout(this Layout<View> layout, State state)
        {
            var stateView = layout.GetStateViews()?.FirstOrDefault(view => view.StateKey == state && view.RepeatCount > 0);

            if (stateView == null)
            {
                return (false, null);
            }

            var states = new ObservableCollection<ShimmerState>(Enumerable.Range(0, stateView.RepeatCount).Select(_ => new ShimmerState(state == State.Loading)));

            return (true, states);
        }
    }
}
