/*
 * A labelled button whose text and spacing are bindable properties, pushed straight into its child
 * views from property-changed callbacks. The control is its own binding context, so bindings
 * inside it resolve against Text and ExternalMargin.
 */
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public partial class FilterSelectorButton : ContentView
    {
        public FilterSelectorButton()
        {
            InitializeComponent();
            // This replaces any inherited context, so bindings a parent puts on this control
            // resolve against the control itself unless they name a Source.
            BindingContext = this;
        }

        public static BindableProperty TextProperty = BindableProperty.Create(
          "Text",
          typeof(string),
          typeof(FilterSelectorButton),
          "",
          propertyChanged: (bindable, oldVal, newVal) =>
          {
              // The type pattern skips null, so assigning null leaves the label showing its
              // previous text.
              if (bindable is FilterSelectorButton controlBeingBound && newVal is string newText)
              {
                  controlBeingBound.ButtonTextLabel.Text = newText;
              }
          });

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, System.StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        public static BindableProperty ExternalMarginProperty = BindableProperty.Create(
          "ExternalMargin",
          typeof(Thickness),
          typeof(FilterSelectorButton),
          new Thickness(8, 10),
          propertyChanged: (bindable, oldVal, newVal) =>
          {
              if (bindable is FilterSelectorButton controlBeingBound)
              {
                  if (newVal != null)
                  {
                      // The margin is applied as the control's own Padding, so the space lies
                      // inside its bounds. The default (8, 10) gives 8 on the left and right and
                      // 10 on the top and bottom.
                      controlBeingBound.Padding = (Thickness)newVal;
                  }
                  else
                  {
                      controlBeingBound.Padding = new Thickness(0);
                  }
              }
          });

        public Thickness ExternalMargin
        {
            get => (Thickness)GetValue(ExternalMarginProperty);
            set
            {
                if (ExternalMargin == value)
                    return;

                SetValue(ExternalMarginProperty, value);
                OnPropertyChanged(nameof(ExternalMargin));
            }
        }
    }
}
