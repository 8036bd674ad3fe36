/*
 * Defines a list cell for a profile row with an optional icon, label, image, switch and
 * separators, each exposed as a bindable property. The constructor sets the inner layout's binding
 * context to the cell itself, so the cell's XAML reads these properties while the cell's own
 * binding context stays with the bound list item. The switch-toggle and tap handlers pass their
 * events on to SwitchCommand and Clicked when those are set.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileCell : ViewCell
	{
		/// <summary>
		/// Every property here uses TwoWay mode, so a binding set on the cell can also receive
		/// values written on the cell.
		/// </summary>
		public static readonly BindableProperty TopSeparatorIsVisibleProperty =
			BindableProperty.Create(nameof(TopSeparatorIsVisible), typeof(bool), typeof(ProfileCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty IconProperty =
			BindableProperty.Create(nameof(Icon), typeof(string), typeof(ProfileCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty IconIsVisibleProperty =
			BindableProperty.Create(nameof(IconIsVisible), typeof(bool), typeof(ProfileCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty LabelProperty =
			BindableProperty.Create(nameof(Label), typeof(string), typeof(ProfileCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty SwitchIsVisibleProperty =
			BindableProperty.Create(nameof(SwitchIsVisible), typeof(bool), typeof(ProfileCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty ImageProperty =
			BindableProperty.Create(nameof(Image), typeof(string), typeof(ProfileCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty ImageIsVisibleProperty =
			BindableProperty.Create(nameof(ImageIsVisible), typeof(bool), typeof(ProfileCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty SeparatorIsVisibleProperty =
			BindableProperty.Create(nameof(SeparatorIsVisible), typeof(bool), typeof(ProfileCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty BottomSeparatorIsVisibleProperty =
			BindableProperty.Create(nameof(BottomSeparatorIsVisible), typeof(bool), typeof(ProfileCell), null, BindingMode.TwoWay);

		/// <summary>
		/// The command's parameter is the switch's new on/off state, supplied by Handle_Toggled.
		/// </summary>
		public static BindableProperty SwitchCommandProperty = BindableProperty.Create(
			nameof(SwitchCommand), typeof(Command<bool>), typeof(ProfileCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty IsSwitchOnProperty =
			BindableProperty.Create(nameof(IsSwitchOn), typeof(bool), typeof(ProfileCell), null, BindingMode.TwoWay);

		/// <summary>
		/// Each setter returns early when the value is unchanged, so no change notification fires.
		/// XAML bindings write through SetValue directly and skip this setter.
		/// </summary>
		public bool TopSeparatorIsVisible
		{
			get => (bool)GetValue(TopSeparatorIsVisibleProperty);
			set
			{
				if (TopSeparatorIsVisible == value)
				{
					return;
				}

				SetValue(TopSeparatorIsVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		public string Icon
		{
			get => (string)GetValue(IconProperty);
			set
			{
				// Ordinal comparison treats two nulls as equal and compares text exactly, ignoring
				// culture and case rules.
				if (string.Equals(Icon, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(IconProperty, value);
				OnPropertyChanged();
			}
		}

		public bool IconIsVisible
		{
			get => (bool)GetValue(IconIsVisibleProperty);
			set
			{
				if (IconIsVisible == value)
				{
					return;
				}

				SetValue(IconIsVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		public string Label
		{
			get => (string)GetValue(LabelProperty);
			set
			{
				if (string.Equals(Label, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(LabelProperty, value);
				OnPropertyChanged();
			}
		}

		public bool SwitchIsVisible
		{
			get => (bool)GetValue(SwitchIsVisibleProperty);
			set
			{
				if (SwitchIsVisible == value)
				{
					return;
				}

				SetValue(SwitchIsVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		public string Image
		{
			get => (string)GetValue(ImageProperty);
			set
			{
				if (string.Equals(Image, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(ImageProperty, value);
				OnPropertyChanged();
			}
		}

		public bool ImageIsVisible
		{
			get => (bool)GetValue(ImageIsVisibleProperty);
			set
			{
				if (ImageIsVisible == value)
				{
					return;
				}

				SetValue(ImageIsVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		public bool SeparatorIsVisible
		{
			get => (bool)GetValue(SeparatorIsVisibleProperty);
			set
			{
				if (SeparatorIsVisible == value)
				{
					return;
				}

				SetValue(SeparatorIsVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		public bool BottomSeparatorIsVisible
		{
			get => (bool)GetValue(BottomSeparatorIsVisibleProperty);
			set
			{
				if (BottomSeparatorIsVisible == value)
				{
					return;
				}

				SetValue(BottomSeparatorIsVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		public Command<bool> SwitchCommand
		{
			get => (Command<bool>)GetValue(SwitchCommandProperty);
			set
			{
				// The static object.Equals is null-safe, so replacing null with null is a no-op.
				if (Equals(SwitchCommand, value))
				{
					return;
				}
				SetValue(SwitchCommandProperty, value);
				OnPropertyChanged();
			}
		}

		public bool IsSwitchOn
		{
			get => (bool)GetValue(IsSwitchOnProperty);
			set
			{
				if (IsSwitchOn == value)
				{
					return;
				}

				SetValue(IsSwitchOnProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// InitializeComponent must run first because it creates ContentContainer; the next line
		/// would fail on a null field otherwise.
		/// </summary>
		public ProfileCell()
		{
			InitializeComponent();
			// Only the inner container is rebound. The cell keeps the binding context inherited
			// from the list, so outer bindings still resolve against the item.
			ContentContainer.BindingContext = this;
		}

		void Handle_Toggled(object sender, ToggledEventArgs e)
		{
			// e.Value is the switch's state after the toggle. A null command means the toggle only
			// changes the switch visually.
			SwitchCommand?.Execute(e.Value);
		}

		public Command Clicked
		{
			get => (Command)GetValue(ClickedProperty);
			set
			{
				if (Equals(Clicked, value))
				{
					return;
				}
				SetValue(ClickedProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Clicked receives the raw EventArgs of the tap as its parameter, not a value of the row.
		/// </summary>
		public static BindableProperty ClickedProperty = BindableProperty.Create(
			nameof(Clicked), typeof(Command), typeof(ProfileCell), null, BindingMode.TwoWay);

		void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// Null-conditional call: taps are ignored when no command is bound.
			Clicked?.Execute(e);
		}


	}
}
