/*
 * A keypad view whose button taps pass the tapped button's text to ActOnKeyPressed. A bindable
 * font size is copied onto each digit and decimal-separator button, and after each layout pass the
 * row spacing is capped at 35 once the spacing element grows taller than that.
 */
using Veltalix.Forms;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TalvoTiaKeypad : KeypadPresenter
	{
		public GridLength RowSpacing
		{
			get => _RowSpacing;
			set
			{
				if( _RowSpacing.Equals( value ) )
					return;

				_RowSpacing = value;
				OnPropertyChanged();
			}
		}

		public String NumbersFontSize
		{
			// The stored double is shown with invariant culture, so the default 24D reads as "24".
			get => Convert.ToString( (Double)GetValue( NumbersFontSizeProperty ), CultureInfo.InvariantCulture );
			set
			{
				if( NumbersFontSize == value )
					return;

				// The text must parse as an invariant-culture number, so "12,5" fails, while
				// "12.5" sets 12.5.
				SetValue( NumbersFontSizeProperty, Double.Parse( value, CultureInfo.InvariantCulture ) );
				OnPropertyChanged();
			}
		}

		public static BindableProperty NumbersFontSizeProperty = BindableProperty.Create( nameof(NumbersFontSize),
				typeof(Double),
				typeof(TalvoTiaKeypad),
				24D,
				BindingMode.TwoWay,
							propertyChanged: ( bindable,
									oldVal,
									newVal ) =>
								{
									if( !( bindable is TalvoTiaKeypad keypad ) )
										return;
									keypad.One.FontSize = (Double)newVal;
									keypad.Two.FontSize = (Double)newVal;
									keypad.Three.FontSize = (Double)newVal;
									keypad.Four.FontSize = (Double)newVal;
									keypad.Five.FontSize = (Double)newVal;
									keypad.Six.FontSize = (Double)newVal;
									keypad.Seven.FontSize = (Double)newVal;
									keypad.Eight.FontSize = (Double)newVal;
									keypad.Nine.FontSize = (Double)newVal;
									keypad.DecimalSeparator.FontSize = (Double)newVal;
									keypad.Zero.FontSize = (Double)newVal;
								} );

		GridLength MAX_ROW_SPACING = 35D;
		/// <summary>
		/// Star sizing lets the spacing row share the free height until OnSizeAllocated caps it.
		/// </summary>
		GridLength _RowSpacing = GridLength.Star;

		public TalvoTiaKeypad()
		{
			InitializeComponent();
		}

		void HandleButtonClicked(
				Object sender,
				EventArgs e )
		{
			// A null button text, or a sender that is not a Button, is sent as "X".
			String text = ( sender as Button )?.Text ?? "X";
			ActOnKeyPressed?.Invoke( text );
		}

		protected override void OnSizeAllocated(
				Double width,
				Double height )
		{
			base.OnSizeAllocated( width, height );
			// The setter returns early when the value is already 35, so repeated layouts raise no
			// further change.
			if( SpacingControlElement.Height > MAX_ROW_SPACING.Value )
			{
				RowSpacing = MAX_ROW_SPACING;
			}
		}

	}
}
