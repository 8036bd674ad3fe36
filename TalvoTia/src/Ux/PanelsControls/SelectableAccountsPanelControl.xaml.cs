/*
 * Shows selectable account items in a stack layout and tracks their loading state. The constructor
 * binds the view to a context that starts as Loading. Initialize then fills the list and sets the
 * state.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using TalvoTia.ViewModel;

namespace TalvoTia.Ux.PanelsControls
{
	public partial class SelectableAccountsPanelControl : ContentView
	{
		internal class Context : INotifyPropertyChanged
		{
			public Context()
			{
				// A new panel stays in Loading until Initialize supplies another state.
				CurrentState = State.Loading;
				IsLoading = true;
			}

			public event PropertyChangedEventHandler PropertyChanged;

			public State CurrentState { get; set; }
			public bool IsLoading { get; set; }
			public Command DisposeCommand { get; set; }
		}

		private Context ownContext;

		private Context OwnContext
		{
			get { return ownContext; }
			set
			{
				// Context does not override Equals, so this compares references and skips
				// notifications when the same instance is assigned again.
				if (Equals(ownContext, value))
					return;

				ownContext = value;
				// AccountStackState is read from the context, so it must be refreshed whenever the
				// context is replaced.
				OnPropertyChanged(nameof(AccountStackState));
				OnPropertyChanged(nameof(OwnContext));
			}
		}

		public StackLayout AccountStack
		{
			get { return SelectableAccountList; }
		}

		public State AccountStackState
		{
			get { return OwnContext.CurrentState; }
		}

		public SelectableAccountsPanelControl()
		{
			InitializeComponent();

			OwnContext = new Context();
			BindingContext = OwnContext;
		}
		public void Initialize(IEnumerable<DisplayAccountSelectorItem> items, State state)
		{
			// A null sequence clears the item source. Otherwise the items are copied into a new
			// collection, so later changes to the caller's sequence do not show.
			if (items == null)
				BindableLayout.SetItemsSource(SelectableAccountList, null);
			else
				BindableLayout.SetItemsSource(SelectableAccountList, new ObservableCollection<DisplayAccountSelectorItem>(items));
			OwnContext.CurrentState = state;
		}
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}
	}
}
