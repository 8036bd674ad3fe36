/*
 * A search box built on a PancakeView that passes styling set on itself to an inner Entry named
 * Input and an image named LeftIcon. Each bindable property's propertyChanged callback copies the
 * new value onto the inner element, so the CLR wrappers only guard against equal values and call
 * SetValue. HandleTextChanged, which has the Entry text-changed handler shape, passes text changes
 * on by one of two routes. The first is an action given to Configure, which receives the old and
 * new text. The second is the public TextChanged event, which is raised only when no action is
 * set.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux.MapControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnlineServiceSearchControl : PancakeView
    {
        /// <summary>
        /// A non-null value is loaded as a file image source, and null clears the icon. The default
        /// is null and the callback runs only on a real change, so the icon keeps whatever source
        /// it was given at load until this is set.
        /// </summary>
        public static BindableProperty LeftIconSourceProperty = BindableProperty.Create(
            "LeftIconSource",
            typeof(string),
            typeof(OnlineServiceSearchControl),
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                var control = bindable as OnlineServiceSearchControl;

                if (control != null)
                {
                    if (newVal != null)
                        control.LeftIcon.Source = ImageSource.FromFile((string)newVal);
                    else
                        control.LeftIcon.Source = null;
                }
            }
        );

        /// <summary>
        /// The 16.0 default is never pushed to Input, because propertyChanged fires only when the
        /// value differs from the current one. Until a different size is set, Input keeps the size
        /// it was given at load.
        /// </summary>
        public static BindableProperty EntryFontSizeProperty = BindableProperty.Create(
            "EntryFontSize",
            typeof(double),
            typeof(OnlineServiceSearchControl),
            16.0,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                var control = bindable as OnlineServiceSearchControl;

                if (control != null)
                {
                    control.Input.FontSize = (double)newVal;
                }
            }
        );

        /// <summary>
        /// As with the font size, this default colour reaches Input only if the property is first
        /// changed away from it and then set again.
        /// </summary>
        public static BindableProperty EntryPlaceholderColorProperty = BindableProperty.Create(
            "EntryPlaceholderColor",
            typeof(Color),
            typeof(OnlineServiceSearchControl),
            Color.FromHex("#555555"),
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                var control = bindable as OnlineServiceSearchControl;

                if (control != null)
                {
                    control.Input.PlaceholderColor = (Color)newVal;
                }
            }
        );

        /// <summary>
        /// Setting a colour other than the default updates Input.TextColor immediately through this
        /// callback.
        /// </summary>
        public static BindableProperty EntryTextColorProperty = BindableProperty.Create(
            "EntryTextColor",
            typeof(Color),
            typeof(OnlineServiceSearchControl),
            Color.FromHex("#323232"),
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                var control = bindable as OnlineServiceSearchControl;

                if (control != null)
                {
                    control.Input.TextColor = (Color)newVal;
                }
            }
        );

        /// <summary>
        /// A null value is copied to Input.FontFamily unchanged.
        /// </summary>
        public static BindableProperty EntryFontFamilyProperty = BindableProperty.Create(
            "EntryFontFamily",
             typeof(string),
             typeof(OnlineServiceSearchControl),
             propertyChanged: (bindable, oldVal, newVal) =>
             {
                 var control = bindable as OnlineServiceSearchControl;

                 if (control != null)
                 {
                     control.Input.FontFamily = (string)newVal;
                 }
             }
         );

        public static BindableProperty EntryPlaceholderFontFamilyProperty = BindableProperty.Create(
            "EntryPlaceholderFontFamily",
             typeof(string),
             typeof(OnlineServiceSearchControl),
             propertyChanged: (bindable, oldVal, newVal) =>
             {
                 var control = bindable as OnlineServiceSearchControl;

                 if (control != null)
                 {
                     control.Input.PlaceholderFontFamily = (string)newVal;
                 }
             }
         );

        /// <summary>
        /// Backing field for the text callback, which is called with the old text and then the new
        /// text.
        /// </summary>
        private Action<string, string> _actOnTextChanged;

        private Action<string, string> ActOnTextChanged
        {
            get
            {
                return _actOnTextChanged;
            }
            set
            {
                // Delegate equality compares the target and method lists, so configuring the same
                // handler twice skips the notification.
                if (Equals(ActOnTextChanged, value))
                {
                    return;
                }

                _actOnTextChanged = value;
                // CallerMemberName makes this a notification for "ActOnTextChanged".
                OnPropertyChanged();
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string LeftIconSource
        {
            get => (string)GetValue(LeftIconSourceProperty);
            set
            {
                // Ordinal comparison, so "Icon.png" and "icon.png" count as different and both
                // reach the callback.
                if (string.Equals(LeftIconSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(LeftIconSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public double EntryFontSize
        {
            get => (double)GetValue(EntryFontSizeProperty);
            set
            {
                // An exact double comparison: setting 16.0 while already at 16.0 returns early,
                // but 16.0000001 goes through.
                if (EntryFontSize == value)
                {
                    return;
                }

                SetValue(EntryFontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public Color EntryPlaceholderColor
        {
            get => (Color)GetValue(EntryPlaceholderColorProperty);
            set
            {
                if (EntryPlaceholderColor == value)
                {
                    return;
                }

                SetValue(EntryPlaceholderColorProperty, value);
                OnPropertyChanged();
            }
        }

        public Color EntryTextColor
        {
            get => (Color)GetValue(EntryTextColorProperty);
            set
            {
                if (EntryTextColor == value)
                {
                    return;
                }

                SetValue(EntryTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public string EntryFontFamily
        {
            get => (string)GetValue(EntryFontFamilyProperty);
            set
            {
                if (string.Equals(EntryFontFamily, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(EntryFontFamilyProperty, value);
                OnPropertyChanged();
            }
        }

        public string EntryPlaceholderFontFamily
        {
            get => (string)GetValue(EntryPlaceholderFontFamilyProperty);
            set
            {
                if (string.Equals(EntryPlaceholderFontFamily, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(EntryPlaceholderFontFamilyProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// InitializeComponent creates Input and LeftIcon from the XAML, and every callback and
        /// method below dereferences them.
        /// </summary>
        public OnlineServiceSearchControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing null removes the action, which lets the TextChanged event take over.
        /// </summary>
        public void Configure(Action<string, string> actOnTextChanged)
        {
            ActOnTextChanged = actOnTextChanged;
        }

        public void SetPlaceholder(string value)
        {
            Input.Placeholder = value;
        }

        public void SetText(string value)
        {
            // Setting the text this way also goes through HandleTextChanged whenever Input raises
            // its text-changed event.
            Input.Text = value;
        }

        public string GetText()
        {
            return Input.Text;
        }

        /// <summary>
        /// This hides the inherited Focus, which returns a bool. A call through a VisualElement
        /// reference still runs the base method on this control rather than on Input.
        /// </summary>
        public void Focus()
        {
            Input.Focus();
        }

        private void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // When an action is configured it takes precedence, and TextChanged subscribers are
            // not notified at all.
            if (ActOnTextChanged != null)
            {
                ActOnTextChanged(e.OldTextValue, e.NewTextValue);
            }
            else if (TextChanged != null)
            {
                // The sender passed on is the original sender, not this control.
                TextChanged(sender, e);
            }
        }
    }
}
