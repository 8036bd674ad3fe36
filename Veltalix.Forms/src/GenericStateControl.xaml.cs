/*
 * Base for views that host a loading view and a success view, each built by a subclass and placed
 * in its matching host. A private Context, given change notification by the PropertyChanged
 * attribute, is the binding context and starts in the Loading state.
 */
using PropertyChanged;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace Veltalix.Forms
{
    public abstract partial class GenericStateControl : ContentView
    {
        [AddINotifyPropertyChangedInterface]
        internal class Context
        {
            public State CurrentState { get; set; } = State.Loading;
            public bool IsLoading { get; set; } = true;
            public Command DisposeCommand { get; set; }
        }

        protected abstract View CreateSuccessStateView();
        protected abstract View CreateLoadingStateView();

        private Context ownContext;
        private Context OwnContext
        {
            get => ownContext;
            set
            {
                if (Equals(ownContext, value))
                    return;

                ownContext = value;
                OnPropertyChanged(nameof(OwnContext));
            }
        }

        protected View SuccessView { get; }
        protected View LoadingView { get; }

        public GenericStateControl()
        {
            InitializeComponent();

            // These abstract calls run inside the base constructor, before the subclass
            // constructor body, so overrides cannot rely on subclass fields set there.
            SuccessView = CreateSuccessStateView();
            LoadingView = CreateLoadingStateView();

            SuccessStateView.Content = SuccessView;
            LoadingStateView.Content = LoadingView;

            OwnContext = new Context();

            BindingContext = OwnContext;
        }
    }
}
