using Veltalix.Forms.Controls.Core;
using Veltalix.Forms.Controls.Internal;
using Veltalix.Forms.Model;
using PanCardView;
using PanCardView.Processors;
using System.Collections;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;

namespace Veltalix.Forms
{
	[XamlFilePath("Controls/MaterialCoverflow.xaml")]
	public class MaterialCoverflow : SquidContentView
	{
		private CoverFlowView myCoverFlow;

		private CoverFlowView MyCoverFlow
		{
			get
			{
				return myCoverFlow;
			}
			set
			{
				if (object.Equals(myCoverFlow, value))
				{
					return;
				}
				myCoverFlow = value;
				OnPropertyChanged("MyCoverFlow");
			}
		}

		public static BindableProperty ItemsSourceProperty = BindableProperty.Create(
			nameof(ItemsSource),
			typeof(IEnumerable),
			typeof(MaterialCoverflow), null, BindingMode.OneWay, null, OnItemsSourcePropertyChanged);

		public static BindableProperty ItemTemplateProperty = BindableProperty.Create(
			nameof(ItemTemplate),
			typeof(DataTemplate),
			typeof(MaterialCoverflow), null, BindingMode.OneWay, null, OnItemTemplatePropertyChanged);

		public static BindableProperty IsCyclicalProperty = BindableProperty.Create(
			nameof(IsCyclical),
			typeof(bool),
			typeof(MaterialCoverflow),
			defaultValue: true,
			BindingMode.OneWay, null, OnIsCyclicalPropertyChanged);

		public static BindableProperty ScaleFactorProperty = BindableProperty.Create(
			nameof(ScaleFactor),
			typeof(double),
			typeof(MaterialCoverflow),
			1.0, BindingMode.OneWay, null, OnScaleFactorPropertyChanged);

		public static BindableProperty PositionShiftProperty = BindableProperty.Create(
			nameof(PositionShift),
			typeof(double),
			typeof(MaterialCoverflow),
			0.0, BindingMode.OneWay, null, OnPositionShiftPropertyChanged);

		public static BindableProperty InnerPaddingProperty = BindableProperty.Create(
			nameof(InnerPadding),
			typeof(Thickness),
			typeof(MaterialCoverflow),
			new Thickness(0), BindingMode.OneWay, null, OnInnerPaddingPropertyChanged);

		public static BindableProperty ShowIndicatorsProperty = BindableProperty.Create(
			nameof(ShowIndicators),
			typeof(bool),
			typeof(MaterialCoverflow),
			false, BindingMode.OneWay, null, OnShowIndicatorsPropertyChanged);

		public static BindableProperty ShimmerForemostItemWidthProperty = BindableProperty.Create(
			nameof(ShimmerForemostItemWidth),
			typeof(double),
			typeof(MaterialCoverflow),
			defaultValue: 261.0, BindingMode.OneWay, null, OnShimmerForemostItemWidthPropertyChanged);

		public static BindableProperty ShimmerForemostItemHeightProperty = BindableProperty.Create(
			nameof(ShimmerForemostItemHeight),
			typeof(double),
			typeof(MaterialCoverflow),
			defaultValue: 164.0, BindingMode.OneWay, null, OnShimmerForemostItemHeightPropertyChanged);

		public static BindableProperty ShimmerBackwardItemWidthProperty = BindableProperty.Create(
			nameof(ShimmerBackwardItemWidth),
			typeof(double),
			typeof(MaterialCoverflow),
			defaultValue: 30.0, BindingMode.OneWay, null, OnShimmerBackwardItemWidthPropertyChanged);

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set
			{
				if (object.Equals(ItemsSource, value))
				{
					return;
				}
				SetValue(ItemsSourceProperty, value);
				OnPropertyChanged("ItemsSource");
			}
		}

		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set
			{
				if (object.Equals(ItemTemplate, value))
				{
					return;
				}
				SetValue(ItemTemplateProperty, value);
				OnPropertyChanged("ItemTemplate");
			}
		}

		public bool IsCyclical
		{
			get { return (bool)GetValue(IsCyclicalProperty); }
			set
			{
				if (IsCyclical == value)
				{
					return;
				}
				SetValue(IsCyclicalProperty, value);
				OnPropertyChanged("IsCyclical");
			}
		}

		public double ScaleFactor
		{
			get { return (double)GetValue(ScaleFactorProperty); }
			set
			{
				if (ScaleFactor == value)
				{
					return;
				}
				SetValue(ScaleFactorProperty, value);
				OnPropertyChanged("ScaleFactor");
			}
		}

		public double PositionShift
		{
			get { return (double)GetValue(PositionShiftProperty); }
			set
			{
				if (PositionShift == value)
				{
					return;
				}
				SetValue(PositionShiftProperty, value);
				OnPropertyChanged("PositionShift");
			}
		}

		public Thickness InnerPadding
		{
			get { return (Thickness)GetValue(InnerPaddingProperty); }
			set
			{
				if (InnerPadding == value)
				{
					return;
				}
				SetValue(InnerPaddingProperty, value);
				OnPropertyChanged("InnerPadding");
			}
		}

		public bool ShowIndicators
		{
			get { return (bool)GetValue(ShowIndicatorsProperty); }
			set
			{
				if (ShowIndicators == value)
				{
					return;
				}
				SetValue(ShowIndicatorsProperty, value);
				OnPropertyChanged("ShowIndicators");
			}
		}

		public double ShimmerForemostItemWidth
		{
			get { return (double)GetValue(ShimmerForemostItemWidthProperty); }
			set
			{
				if (ShimmerForemostItemWidth == value)
				{
					return;
				}
				SetValue(ShimmerForemostItemWidthProperty, value);
				OnPropertyChanged("ShimmerForemostItemWidth");
			}
		}

		public double ShimmerForemostItemHeight
		{
			get { return (double)GetValue(ShimmerForemostItemHeightProperty); }
			set
			{
				if (ShimmerForemostItemHeight == value)
				{
					return;
				}
				SetValue(ShimmerForemostItemHeightProperty, value);
				OnPropertyChanged("ShimmerForemostItemHeight");
			}
		}

		public double ShimmerBackwardItemWidth
		{
			get { return (double)GetValue(ShimmerBackwardItemWidthProperty); }
			set
			{
				if (ShimmerBackwardItemWidth == value)
				{
					return;
				}
				SetValue(ShimmerBackwardItemWidthProperty, value);
				OnPropertyChanged("ShimmerBackwardItemWidth");
			}
		}

		private Context ownContext;

		private Context OwnContext
		{
			get
			{
				return ownContext;
			}
			set
			{
				if (object.Equals(ownContext, value))
				{
					return;
				}
				ownContext = value;
				OnPropertyChanged("OwnContext");
			}
		}

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private StackLayout MySquidLayout;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private ShimmerLayout MyShimmerArea;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private BoxView ShimmerForemostItem;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private BoxView ShimmerBackwardItem;

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private ContentView CoverflowContainer;

		internal override Layout<View> SquidLayout => MySquidLayout;

		internal override ShimmerLayout ShimmerArea => MyShimmerArea;

		internal override Dictionary<VisualElement, BoxView> ShimmerMatches => null;

		public MaterialCoverflow()
		{
			InitializeComponent();

			OwnContext = new Context();
			BindingContext = OwnContext;
		}

		[GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void InitializeComponent()
		{
			this.LoadFromXaml(typeof(MaterialCoverflow));
			MySquidLayout = this.FindByName<StackLayout>("MySquidLayout");
			MyShimmerArea = this.FindByName<ShimmerLayout>("MyShimmerArea");
			ShimmerForemostItem = this.FindByName<BoxView>("ShimmerForemostItem");
			ShimmerBackwardItem = this.FindByName<BoxView>("ShimmerBackwardItem");
			CoverflowContainer = this.FindByName<ContentView>("CoverflowContainer");
		}

		public void Initialize(IEnumerable items)
		{
			ItemsSource = items;

			if (items != null && MyCoverFlow != null)
			{
				MyCoverFlow.SelectedIndex = 0;
			}
		}

		public void Initialize(IEnumerable items, ControlState state)
		{
			Initialize(items);
			Update(state);
		}

		public override void Update(ControlState state)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				switch (state)
				{
					case ControlState.Success:
						DestroyLoading();
						break;
					case ControlState.Error:
						StopLoading();
						break;
					case ControlState.Loading:
						ResumeLoading();
						break;
					case ControlState.None:
					case ControlState.Empty:
						DestroyLoading();
						break;
				}

				OwnContext.CurrentState = state.ToSquidState();
			});
		}

		public override void StopLoading()
		{
			OwnContext.IsLoading = false;
		}

		public override void ResumeLoading()
		{
			OwnContext.IsLoading = true;
		}

		public override void DestroyLoading()
		{
			StopLoading();
			OwnContext.DisposeCommand?.Execute(null);
		}

		private void EnsureCoverFlowView()
		{
			if (MyCoverFlow == null)
			{
				IProcessor processor = new CoverFlowProcessor { ScaleFactor = ScaleFactor };
				MyCoverFlow = new CoverFlowView(processor)
				{
					PositionShiftValue = PositionShift,
					Padding = InnerPadding,
					IsCyclical = IsCyclical,
					ItemTemplate = ItemTemplate,
					ItemsSource = ItemsSource,
					IsHorizontalOrientation = true
				};

				CoverflowContainer.Content = MyCoverFlow;
			}
		}

		private void InvalidateCoverFlow()
		{
			CoverflowContainer.Content = null;
			MyCoverFlow = null;
			EnsureCoverFlowView();

			if (ShowIndicators)
			{
				MyCoverFlow.Children.Add(new CoverFlowIndicators());
			}
		}

		#region BindingChanging
		private static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow coverFlow))
			{
				return;
			}

			coverFlow.EnsureCoverFlowView();

			if (newVal is IEnumerable items)
			{
				coverFlow.MyCoverFlow.ItemsSource = items;
			}
		}

		private static void OnItemTemplatePropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow coverFlow))
			{
				return;
			}

			coverFlow.EnsureCoverFlowView();

			if (newVal is DataTemplate dataTemplate)
			{
				coverFlow.MyCoverFlow.ItemTemplate = dataTemplate;
			}
		}

		private static void OnIsCyclicalPropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow coverFlow))
			{
				return;
			}

			coverFlow.EnsureCoverFlowView();
			coverFlow.MyCoverFlow.IsCyclical = (bool)newVal;
		}

		private static void OnScaleFactorPropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow coverFlow))
			{
				return;
			}

			coverFlow.InvalidateCoverFlow();
		}

		private static void OnPositionShiftPropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow coverFlow))
			{
				return;
			}

			coverFlow.EnsureCoverFlowView();
			coverFlow.MyCoverFlow.PositionShiftValue = (double)newVal;
		}

		private static void OnInnerPaddingPropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow coverFlow))
			{
				return;
			}

			coverFlow.EnsureCoverFlowView();
			coverFlow.MyCoverFlow.Padding = (Thickness)newVal;
		}

		private static void OnShowIndicatorsPropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow coverFlow))
			{
				return;
			}

			coverFlow.EnsureCoverFlowView();

			if ((bool)newVal)
			{
				coverFlow.MyCoverFlow.Children.Add(new CoverFlowIndicators());
				return;
			}

			if (coverFlow.MyCoverFlow.Children.Any(child => child is CoverFlowIndicators))
			{
				View indicator = coverFlow.MyCoverFlow.Children.First(child => child is CoverFlowIndicators);
				coverFlow.MyCoverFlow.Children.Remove(indicator);
			}
		}

		private static void OnShimmerForemostItemWidthPropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow material))
			{
				return;
			}

			material.ShimmerForemostItem.WidthRequest = (double)newVal;
		}

		private static void OnShimmerForemostItemHeightPropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow material))
			{
				return;
			}

			material.ShimmerForemostItem.HeightRequest = (double)newVal;
		}

		private static void OnShimmerBackwardItemWidthPropertyChanged(BindableObject bindable, object oldVal, object newVal)
		{
			if (!(bindable is MaterialCoverflow material))
			{
				return;
			}

			material.ShimmerBackwardItem.WidthRequest = (double)newVal;
			material.ShimmerBackwardItem.HeightRequest = material.ShimmerForemostItemHeight * material.ScaleFactor;
		}
		#endregion

		#region Internal Context
		internal class Context : INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;

			private State currentState;

			public State CurrentState
			{
				get
				{
					return currentState;
				}
				set
				{
					if (currentState == value)
					{
						return;
					}
					currentState = value;
					OnPropertyChanged("CurrentState");
				}
			}

			private bool isLoading;

			public bool IsLoading
			{
				get
				{
					return isLoading;
				}
				set
				{
					if (isLoading == value)
					{
						return;
					}
					isLoading = value;
					OnPropertyChanged("IsLoading");
				}
			}

			private Command disposeCommand;

			public Command DisposeCommand
			{
				get
				{
					return disposeCommand;
				}
				set
				{
					if (object.Equals(disposeCommand, value))
					{
						return;
					}
					disposeCommand = value;
					OnPropertyChanged("DisposeCommand");
				}
			}

			public Context()
			{
				CurrentState = State.Loading;
				IsLoading = true;
			}

			protected void OnPropertyChanged(string propertyName)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
