/*
 * Implements a map search bar: a rounded container that holds a text entry, optional left and
 * right icons, a separator after the right icon, and an area that can be tapped. Styling values
 * set on the control go through bindable properties, and their change callbacks copy each value
 * onto the child elements that InitializeComponent creates (Input, LeftIcon, RightIcon,
 * RightIconSeparator, UnfocusableClickableArea). User interaction comes in through four private
 * Handle methods. Each one runs the callback given to Configure if there is one, and otherwise
 * raises the matching public event, so a single interaction never triggers both. IsOnlyClickable
 * switches the control between an editable search field and a surface that only responds to taps.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux.MapControls
{
    public partial class MapSearchControl : PancakeView
    {
        /// <summary>
        /// Each event is raised only when no callback is set for the same interaction, so a caller
        /// that uses Configure receives no events for the interactions it covers.
        /// </summary>
        public event EventHandler<EventArgs> LeftIconTapped;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EventArgs> RightIconTapped;
        public event EventHandler<EventArgs> Clicked;

        /// <summary>
        /// Backing fields for the callbacks passed to Configure; a null field sends that
        /// interaction to the public event instead.
        /// </summary>
        Action leftIconTappedAction;
        Action<string, string> textChangedAction;
        Action rightIconTappedAction;
        Action clickAction;

        /// <summary>
        /// The equality check skips the change notification when an equal delegate is assigned
        /// again; delegate equality compares target and method, so a new delegate for the same
        /// method on the same object counts as unchanged.
        /// </summary>
        Action ActOnLeftIconTapped
        {
            get => leftIconTappedAction;
            set
            {
                if (object.Equals(leftIconTappedAction, value))
                {
                    return;
                }

                leftIconTappedAction = value;

                OnPropertyChanged(nameof(ActOnLeftIconTapped));
            }
        }

        /// <summary>
        /// Unlike the other three, this check reads through the property getter rather than the
        /// field, but the getter returns the same field, so the behaviour is the same.
        /// </summary>
        Action<string, string> ActOnTextChanged
        {
            get => textChangedAction;
            set
            {
                if (object.Equals(ActOnTextChanged, value))
                {
                    return;
                }

                textChangedAction = value;

                OnPropertyChanged(nameof(ActOnTextChanged));
            }
        }

        Action ActOnRightIconTapped
        {
            get => rightIconTappedAction;
            set
            {
                if (object.Equals(rightIconTappedAction, value))
                {
                    return;
                }

                rightIconTappedAction = value;

                OnPropertyChanged(nameof(ActOnRightIconTapped));
            }
        }

        Action ActOnClick
        {
            get => clickAction;
            set
            {
                if (object.Equals(clickAction, value))
                {
                    return;
                }

                clickAction = value;

                OnPropertyChanged(nameof(ActOnClick));
            }
        }

        /// <summary>
        /// SetValue runs the propertyChanged callback of IsOnlyClickableProperty, which enables or
        /// disables the entry and the clickable overlay; the early return means assigning the
        /// current value changes nothing.
        /// </summary>
        public bool IsOnlyClickable
        {
            get => (bool)GetValue(IsOnlyClickableProperty);
            set
            {
                if (IsOnlyClickable == value)
                {
                    return;
                }

                SetValue(IsOnlyClickableProperty, value);

                OnPropertyChanged(nameof(IsOnlyClickable));
            }
        }

        public bool RightIconSeparatorIsVisible
        {
            get => (bool)GetValue(RightIconSeparatorIsVisibleProperty);
            set
            {
                if (RightIconSeparatorIsVisible == value)
                {
                    return;
                }

                SetValue(RightIconSeparatorIsVisibleProperty, value);

                OnPropertyChanged(nameof(RightIconSeparatorIsVisible));
            }
        }

        public string LeftIconSource
        {
            get => (string)GetValue(LeftIconSourceProperty);
            set
            {
                // Ordinal comparison is case-sensitive, so changing "Icon.png" to "icon.png"
                // counts as a change and reloads the image.
                if (String.Equals(LeftIconSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(LeftIconSourceProperty, value);

                OnPropertyChanged(nameof(LeftIconSource));
            }
        }

        public string RightIconSource
        {
            get => (string)GetValue(RightIconSourceProperty);
            set
            {
                if (String.Equals(RightIconSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(RightIconSourceProperty, value);

                OnPropertyChanged(nameof(RightIconSource));
            }
        }

        public double EntryFontSize
        {
            get => (double)GetValue(EntryFontSizeProperty);
            set
            {
                // Uses exact double equality, so only a bit-identical size is treated as
                // unchanged.
                if (EntryFontSize == value)
                {
                    return;
                }

                SetValue(EntryFontSizeProperty, value);

                OnPropertyChanged(nameof(EntryFontSize));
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

                OnPropertyChanged(nameof(EntryPlaceholderColor));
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

                OnPropertyChanged(nameof(EntryTextColor));
            }
        }

        public string EntryFontFamily
        {
            get => (string)GetValue(EntryFontFamilyProperty);
            set
            {
                if (String.Equals(EntryFontFamily, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(EntryFontFamilyProperty, value);

                OnPropertyChanged(nameof(EntryFontFamily));
            }
        }

        public string EntryPlaceholderFontFamily
        {
            get => (string)GetValue(EntryPlaceholderFontFamilyProperty);
            set
            {
                if (String.Equals(EntryPlaceholderFontFamily, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(EntryPlaceholderFontFamilyProperty, value);

                OnPropertyChanged(nameof(EntryPlaceholderFontFamily));
            }
        }

        /// <summary>
        /// Defaults do not invoke propertyChanged, so each child keeps its markup value until the
        /// property is actually assigned.
        /// </summary>
        public static BindableProperty IsOnlyClickableProperty = BindableProperty.Create(
            nameof(IsOnlyClickable),
            typeof(bool),
            typeof(MapSearchControl),
            false,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is MapSearchControl instance)
                {
                    // The two flags are always opposite. For true, the entry is disabled and the
                    // overlay stops being input-transparent, so it catches taps; for false, the
                    // entry can be edited and touches pass through the overlay to it.
                    instance.Input.IsEnabled = !(bool)newVal;
                    instance.UnfocusableClickableArea.InputTransparent = !(bool)newVal;
                }
            });

        public static BindableProperty RightIconSeparatorIsVisibleProperty = BindableProperty.Create(
            nameof(RightIconSeparatorIsVisible),
            typeof(bool),
            typeof(MapSearchControl),
            false,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is MapSearchControl instance)
                {
                    // The separator's visibility follows the flag directly, with no link to
                    // whether a right icon is set.
                    instance.RightIconSeparator.IsVisible = (bool)newVal;
                }
            });

        public static BindableProperty LeftIconSourceProperty = BindableProperty.Create(
            nameof(LeftIconSource),
            typeof(string),
            typeof(MapSearchControl),
            null,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is MapSearchControl instance)
                {
                    // Null clears the image; any other string is loaded as a file image source
                    // under that name.
                    if (newVal != null)
                    {
                        instance.LeftIcon.Source = ImageSource.FromFile((string)newVal);
                    }
                    else
                    {
                        instance.LeftIcon.Source = null;
                    }
                }
            });

        public static BindableProperty RightIconSourceProperty = BindableProperty.Create(
            nameof(RightIconSource),
            typeof(string),
            typeof(MapSearchControl),
            null,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is MapSearchControl instance)
                {
                    // Mirrors the left icon: null empties the right image, and anything else is
                    // loaded by file name.
                    if (newVal != null)
                    {
                        instance.RightIcon.Source = ImageSource.FromFile((string)newVal);
                    }
                    else
                    {
                        instance.RightIcon.Source = null;
                    }
                }
            });

        /// <summary>
        /// A default of 14.0 applies to the property only; the entry's own size stays as it is
        /// until a value is assigned.
        /// </summary>
        public static BindableProperty EntryFontSizeProperty = BindableProperty.Create(
            nameof(EntryFontSize),
            typeof(double),
            typeof(MapSearchControl),
            14.0,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is MapSearchControl instance)
                {
                    instance.Input.FontSize = (double)newVal;
                }
            });

        /// <summary>
        /// Default placeholder colour, used only when reading the property before it is set;
        /// assigning a value copies it onto the entry's placeholder.
        /// </summary>
        public static BindableProperty EntryPlaceholderColorProperty = BindableProperty.Create(
            nameof(EntryPlaceholderColor),
            typeof(Color),
            typeof(MapSearchControl),
            Color.FromHex("#555555"),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is MapSearchControl instance)
                {
                    instance.Input.PlaceholderColor = (Color)newVal;
                }
            });

        /// <summary>
        /// Default text colour, a darker grey than the placeholder default; like the others, it
        /// reaches the entry only once a value is assigned.
        /// </summary>
        public static BindableProperty EntryTextColorProperty = BindableProperty.Create(
            nameof(EntryTextColor),
            typeof(Color),
            typeof(MapSearchControl),
            Color.FromHex("#323232"),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is MapSearchControl instance)
                {
                    instance.Input.TextColor = (Color)newVal;
                }
            });

        public static BindableProperty EntryFontFamilyProperty = BindableProperty.Create(
            nameof(EntryFontFamily),
            typeof(string),
            typeof(MapSearchControl),
            null,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is MapSearchControl instance)
                {
                    // Null is passed through as it is, which leaves the entry on its default font.
                    instance.Input.FontFamily = (string)newVal;
                }
            });

        public static BindableProperty EntryPlaceholderFontFamilyProperty = BindableProperty.Create(
            nameof(EntryPlaceholderFontFamily),
            typeof(string),
            typeof(MapSearchControl),
            null,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is MapSearchControl instance)
                {
                    // Placeholder font is kept separate from the text font, so the two can differ.
                    instance.Input.PlaceholderFontFamily = (string)newVal;
                }
            });

        public MapSearchControl()
        {
            // Creates the child elements that every property callback and public method
            // dereferences.
            InitializeComponent();
        }

        /// <summary>
        /// Replaces all four callbacks in a single call; passing null for one of them sends that
        /// interaction back to its event, and calling this again overwrites the earlier set.
        /// </summary>
        public void Configure(
            Action actOnLeftIconTapped,
            Action<string, string> actOnTextChanged,
            Action actOnRightIconTapped,
            Action actOnClick)
        {
            ActOnLeftIconTapped = actOnLeftIconTapped;
            ActOnTextChanged = actOnTextChanged;
            ActOnRightIconTapped = actOnRightIconTapped;
            ActOnClick = actOnClick;
        }

        public void SetPlaceholder(string value)
        {
            // Writes straight to the entry with no bindable property behind it, so reading the
            // value back is only possible through Input.
            Input.Placeholder = value;
        }

        public void SetText(string value)
        {
            // Sets the entry text directly; this does not go through IsOnlyClickable, so text can
            // be shown even while the entry is disabled.
            Input.Text = value;
        }

        /// <summary>
        /// Sends focus to the inner entry instead of the container, for calls made through this
        /// type.
        /// </summary>
        public void Focus()
        {
            Input.Focus();
        }

        void HandleLeftIconTapped(object sender, EventArgs e)
        {
            // The early return makes the callback take the place of LeftIconTapped rather than run
            // alongside it.
            if (ActOnLeftIconTapped != null)
            {
                ActOnLeftIconTapped();

                return;
            }
            
            LeftIconTapped?.Invoke(sender, e);
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            if (ActOnTextChanged != null)
            {
                // Passes the old and new text in that order; typing "e" after "caf" gives ("caf",
                // "cafe").
                ActOnTextChanged(e.OldTextValue, e.NewTextValue);

                return;
            }
            
            // The entry's own sender and arguments are passed on as they are, so subscribers see
            // the inner entry as the sender.
            TextChanged?.Invoke(sender, e);
        }

        void HandleRightIconTapped(object sender, EventArgs e)
        {
            if (ActOnRightIconTapped != null)
            {
                ActOnRightIconTapped();

                return;
            }
            
            // Same fallback as the left icon: the event fires only when no right-icon callback is
            // configured.
            RightIconTapped?.Invoke(sender, e);
        }

        /// <summary>
        /// Handles taps on the area that IsOnlyClickable makes tappable; ActOnClick takes
        /// precedence over the Clicked event.
        /// </summary>
        void HandleInactiveAreaTapped(object sender, EventArgs e)
        {
            if (ActOnClick != null)
            {
                ActOnClick();

                return;
            }
            
            Clicked?.Invoke(sender, e);
        }
    }
}
