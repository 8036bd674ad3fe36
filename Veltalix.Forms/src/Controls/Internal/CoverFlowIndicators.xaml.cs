/*
 * Indicator control for a PanCardView carousel, with its layout loaded from XAML by
 * InitializeComponent, that adds a bindable BorderColor defaulting to black.
 */
using Xamarin.Forms;

using PanCardView.Controls;

namespace Veltalix.Forms.Controls.Internal
{
    public partial class CoverFlowIndicators : IndicatorsControl
    {
        /// <summary>
        /// The change callback copies the new color only when the bindable object is a CircleFrame;
        /// otherwise setting the property only stores the value.
        /// </summary>
        public static BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor),
            typeof(Color),
            typeof(CoverFlowIndicators),
            Color.Black,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is CircleFrame circleFrame)
                {
                    circleFrame.BorderColor = (Color) newVal;
                }
            }
        );

        public Color BorderColor
        {
            get => (Color) GetValue(BorderColorProperty);
            set
            {
                // An equal color returns before SetValue, so the callback and the notification are
                // both skipped.
                if (BorderColor == value)
                {
                    return;
                }

                SetValue(BorderColorProperty, value);

                OnPropertyChanged(nameof(BorderColor));
            }
        }

        public CoverFlowIndicators()
        {
            InitializeComponent();
        }
    }
}
