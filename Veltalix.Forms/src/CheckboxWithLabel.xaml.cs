/*
 * Shows a label beside a tappable checkbox image and exposes the label text, style and font size
 * and the two image file names as bindable properties. RootLayout's binding context is the control
 * itself, so its bindings resolve against these properties. Callers give the starting state and a
 * callback through Configure. Each click flips IsChecked, swaps the image and then reports the new
 * state. The image is picked only in UpdateImage, so the image names must be set before Configure
 * or a click for the right file to show.
 */
using System;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public partial class CheckboxWithLabel : ContentView
    {
        /// <summary>
        /// Has no default text and an empty change callback, so setting it only stores the value
        /// and notifies bindings.
        /// </summary>
        public static BindableProperty LabelTextProperty = BindableProperty.Create(
          "LabelText",
          typeof(string),
          typeof(CheckboxWithLabel),
          null,
          propertyChanged: (bindable, old, newVal) =>
          {
          });

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set
            {
                // Ordinal comparison turns an identical string into a no-op, so OnPropertyChanged
                // is not raised for a value that did not change.
                if (string.Equals(LabelText, value, StringComparison.Ordinal))
                    return;

                SetValue(LabelTextProperty, value);
                OnPropertyChanged(nameof(LabelText));
            }
        }

        public static BindableProperty LabelStyleProperty = BindableProperty.Create(
          "LabelStyle",
          typeof(Style),
          typeof(CheckboxWithLabel),
          null,
          propertyChanged: (bindable, old, newVal) =>
          {
          });
        public Style LabelStyle
        {
            get => (Style)GetValue(LabelStyleProperty);
            set
            {
                // This is object.Equals, which handles null, so assigning null over null returns
                // early.
                if (Equals(LabelStyle, value))
                    return;

                SetValue(LabelStyleProperty, value);
                OnPropertyChanged(nameof(LabelStyle));
            }
        }

        /// <summary>
        /// The default is the double literal 12.0 because the getter unboxes with a (double) cast.
        /// </summary>
        public static BindableProperty LabelFontSizeProperty = BindableProperty.Create(
          "LabelFontSize",
          typeof(double),
          typeof(CheckboxWithLabel),
          12.0,
          propertyChanged: (bindable, old, newVal) =>
          {
          });

        public double LabelFontSize
        {
            get => (double)GetValue(LabelFontSizeProperty);
            set
            {
                // Exact double comparison: NaN never equals itself, so assigning NaN always writes
                // and notifies.
                if (LabelFontSize == value)
                    return;

                SetValue(LabelFontSizeProperty, value);
                OnPropertyChanged(nameof(LabelFontSize));
            }
        }

        public static BindableProperty CheckedImageNameProperty = BindableProperty.Create(
          "CheckedImageName",
          typeof(string),
          typeof(CheckboxWithLabel),
          null,
          propertyChanged: (bindable, old, newVal) =>
          {
          });

        public string CheckedImageName
        {
            get => (string)GetValue(CheckedImageNameProperty);
            set
            {
                if (string.Equals(CheckedImageName, value, StringComparison.Ordinal))
                    return;

                SetValue(CheckedImageNameProperty, value);
                OnPropertyChanged(nameof(CheckedImageName));
            }
        }

        public static BindableProperty UncheckedImageNameProperty = BindableProperty.Create(
          "UncheckedImageName",
          typeof(string),
          typeof(CheckboxWithLabel),
          null,
          propertyChanged: (bindable, old, newVal) =>
          {
          });

        public string UncheckedImageName
        {
            get => (string)GetValue(UncheckedImageNameProperty);
            set
            {
                if (string.Equals(UncheckedImageName, value, StringComparison.Ordinal))
                    return;

                SetValue(UncheckedImageNameProperty, value);
                OnPropertyChanged(nameof(UncheckedImageName));
            }
        }

        public CheckboxWithLabel()
        {
            InitializeComponent();
            // Only RootLayout gets this context; the ContentView keeps the context it inherits
            // from its parent.
            RootLayout.BindingContext = this;
        }

        /// <summary>
        /// Plain property, not bindable: setting it directly neither redraws the image nor calls
        /// OnStateChanged.
        /// </summary>
        public bool IsChecked { get; set; }
        Action<bool> OnStateChanged { get; set; }

        /// <summary>
        /// Stores the callback first, sets the state and draws it, but does not invoke the
        /// callback, so the initial state is not reported back.
        /// </summary>
        public void Configure(bool isChecked, Action<bool> actOnStateChange)
        {
            OnStateChanged = actOnStateChange;
            IsChecked = isChecked;
            UpdateImage();
        }

        private void ChangeStateButton_Clicked(object sender, EventArgs e)
        {
            // Order matters: the state flips, the image follows it, then the callback gets the new
            // value. For example, false becomes true, CheckedImageName is shown, and the callback
            // receives true.
            IsChecked = !IsChecked;
            UpdateImage();
            OnStateChanged?.Invoke(IsChecked);
        }

        private void UpdateImage()
        {
            Checkbox.Source = IsChecked ? ImageSource.FromFile(CheckedImageName)
                            : ImageSource.FromFile(UncheckedImageName);
        }
    }
}
