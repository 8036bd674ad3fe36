/*
 * Renders an error card with a tappable reload action, and while a caller-supplied async reload
 * runs it swaps the message for an activity indicator. Each bindable property's change callback
 * pushes the new value onto a named XAML child: the MyContent card, the MyErrorMessage and
 * MyReloadText labels, the MyReloadIcon image or the MyReloadLoading indicator. The border and
 * shadow properties share state: HasBorder and HasShadow create or drop the card's Border or
 * DropShadow object, and the other border or shadow callbacks rewrite all three of its fields from
 * current values, but only while the flag is on. Callers hand over the reload delegate through
 * Configure. A tap then runs that delegate behind the IsActing guard and fades between content and
 * indicator, while Update(bool) shows or collapses the whole view on the main thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Device = Xamarin.Forms.Device;
using Binding = Xamarin.Forms.Binding;
using Style = Xamarin.Forms.Style;

namespace Veltalix.Forms
{
    public partial class MaterialLoadingError : ContentView
    {
        #region Properties

        /// <summary>
        /// Two-way double, default 60, mirrored into MyContent.HeightRequest; Update(bool) also
        /// reads it as the height to restore when the view is shown. The callback only runs when
        /// the value changes, so until the property is first set the card keeps whatever height the
        /// XAML gives it.
        /// </summary>
        public static readonly BindableProperty InnerHeightProperty =
            BindableProperty.Create(nameof(InnerHeight),
                typeof(double), typeof(MaterialLoadingError),
                60.0, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                        c.MyContent.HeightRequest = (double)newVal;
                });

        /// <summary>
        /// Every public property below uses this setter shape: return early on an equal value,
        /// store it through SetValue (which fires the change callback), then raise a notification
        /// under the property's own name via the caller-member-name argument.
        /// </summary>
        public double InnerHeight
        {
            get => (double)GetValue(InnerHeightProperty);
            set
            {
                if (InnerHeight == value)
                    return;

                SetValue(InnerHeightProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default corner radius of 10 on all four corners, copied straight onto the card's
        /// CornerRadius.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty =
            BindableProperty.Create(nameof(BorderRadius),
                typeof(CornerRadius), typeof(MaterialLoadingError),
                new CornerRadius(10), BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                        c.MyContent.CornerRadius = (CornerRadius)newVal;
                });

        public CornerRadius BorderRadius
        {
            get => (CornerRadius)GetValue(BorderRadiusProperty);
            set
            {
                if (BorderRadius == value) return;
                SetValue(BorderRadiusProperty, value);
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Default Thickness(0, 14) means no horizontal padding and 14 units at top and bottom,
        /// applied as the card's inner padding.
        /// </summary>
        public static readonly BindableProperty InnerPaddingProperty =
            BindableProperty.Create(nameof(InnerPadding),
                typeof(Thickness), typeof(MaterialLoadingError),
                new Thickness(0, 14), BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                        c.MyContent.Padding = (Thickness)newVal;
                });

        public Thickness InnerPadding
        {
            get => (Thickness)GetValue(InnerPaddingProperty);
            set
            {
                if (InnerPadding == value) return;
                SetValue(InnerPaddingProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Toggles the card's border object; the other three border properties only reach the card
        /// while this is true.
        /// </summary>
        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create(nameof(HasBorder),
                typeof(bool), typeof(MaterialLoadingError),
                true, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                    {
                        var hasBorder = (bool)newVal;

                        // Turning the border on when an object already exists leaves that object
                        // untouched, so its earlier colour, width and style stay as they were.
                        if (hasBorder && c.MyContent.Border == null)
                        {
                            // The new border is built from the current BorderColor, BorderWidth
                            // and BorderStyle, including any values stored while the border was
                            // off.
                            c.MyContent.Border = new Border
                            {
                                Color = c.BorderColor,
                                Thickness = c.BorderWidth,
                                DrawingStyle = c.BorderStyle,
                            };
                        }
                        else if (!hasBorder)
                        {
                            // Dropping the object discards its settings on the card, but the
                            // bindable values remain, so re-enabling rebuilds the border from
                            // them.
                            c.MyContent.Border = null;
                        }
                    }
                });

        public bool HasBorder
        {
            get => (bool)GetValue(HasBorderProperty);
            set
            {
                if (HasBorder == value) return;
                SetValue(HasBorderProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// While HasBorder is false a new colour is only stored. For example, with the border off,
        /// set BorderColor to Red; a later HasBorder = true builds a border that is Red, width 1
        /// and Inside by default.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor),
                typeof(Color), typeof(MaterialLoadingError),
                Color.LightGray, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c && c.HasBorder)
                    {
                        // An empty Border is created if none exists yet, and all three fields are
                        // then rewritten so colour, width and style always agree with the bindable
                        // values.
                        if (c.MyContent.Border == null)
                            c.MyContent.Border = new Border();

                        c.MyContent.Border.Color = (Color)newVal;
                        c.MyContent.Border.Thickness = c.BorderWidth;
                        c.MyContent.Border.DrawingStyle = c.BorderStyle;
                    }
                });

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set
            {
                if (BorderColor == value) return;
                SetValue(BorderColorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Border width is an int (default 1) and is assigned directly to the Border's Thickness;
        /// the same guard and rewrite-all-fields pattern as BorderColor applies.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth),
                typeof(int), typeof(MaterialLoadingError),
                1, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c && c.HasBorder)
                    {
                        if (c.MyContent.Border == null)
                            c.MyContent.Border = new Border();

                        c.MyContent.Border.Color = c.BorderColor;
                        c.MyContent.Border.Thickness = (int)newVal;
                        c.MyContent.Border.DrawingStyle = c.BorderStyle;
                    }
                });

        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set
            {
                if (BorderWidth == value) return;
                SetValue(BorderWidthProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Drawing style defaults to Inside; like the other border properties it is applied only
        /// while HasBorder is true.
        /// </summary>
        public static readonly BindableProperty BorderStyleProperty =
            BindableProperty.Create(nameof(BorderStyle),
                typeof(BorderDrawingStyle), typeof(MaterialLoadingError),
                BorderDrawingStyle.Inside, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c && c.HasBorder)
                    {
                        if (c.MyContent.Border == null)
                            c.MyContent.Border = new Border();

                        c.MyContent.Border.Color = c.BorderColor;
                        c.MyContent.Border.Thickness = c.BorderWidth;
                        c.MyContent.Border.DrawingStyle = (BorderDrawingStyle)newVal;
                    }
                });

        public BorderDrawingStyle BorderStyle
        {
            get => (BorderDrawingStyle)GetValue(BorderStyleProperty);
            set
            {
                if (BorderStyle == value) return;
                SetValue(BorderStyleProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same pattern as HasBorder, applied to the card's DropShadow: on creates a shadow only if
        /// none exists, off sets it to null.
        /// </summary>
        public static readonly BindableProperty HasShadowProperty =
            BindableProperty.Create(nameof(HasShadow),
                typeof(bool), typeof(MaterialLoadingError),
                true, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                    {
                        var hasShadow = (bool)newVal;

                        // An existing shadow is kept as is; a new one takes the current
                        // ShadowColor, ShadowBlur and ShadowOffset.
                        if (hasShadow && c.MyContent.Shadow == null)
                        {
                            c.MyContent.Shadow = new DropShadow()
                            {
                                Color = c.ShadowColor,
                                BlurRadius = c.ShadowBlur,
                                Offset = c.ShadowOffset,
                            };
                        }
                        else if (!hasShadow)
                        {
                            c.MyContent.Shadow = null;
                        }
                    }
                });

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set
            {
                if (HasShadow == value) return;
                SetValue(HasShadowProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ShadowColorProperty =
            BindableProperty.Create(nameof(ShadowColor),
                typeof(Color), typeof(MaterialLoadingError),
                Color.LightGray, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    // Applied only while HasShadow is true; otherwise the colour is stored and
                    // picked up when the shadow is next created.
                    if (bindable is MaterialLoadingError c && c.HasShadow)
                    {
                        // Creating a bare DropShadow here, then setting all three fields, keeps
                        // colour, blur and offset consistent with the bindable values.
                        if (c.MyContent.Shadow == null)
                            c.MyContent.Shadow = new DropShadow();

                        c.MyContent.Shadow.Color = (Color)newVal;
                        c.MyContent.Shadow.BlurRadius = c.ShadowBlur;
                        c.MyContent.Shadow.Offset = c.ShadowOffset;
                    }
                });

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set
            {
                if (ShadowColor == value) return;
                SetValue(ShadowColorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Blur radius is a float, default 5, written onto the shadow together with the current
        /// colour and offset.
        /// </summary>
        public static readonly BindableProperty ShadowBlurProperty =
            BindableProperty.Create(nameof(ShadowBlur),
                typeof(float), typeof(MaterialLoadingError),
                5f, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c && c.HasShadow)
                    {
                        if (c.MyContent.Shadow == null)
                            c.MyContent.Shadow = new DropShadow();

                        c.MyContent.Shadow.Color = c.ShadowColor;
                        c.MyContent.Shadow.BlurRadius = (float)newVal;
                        c.MyContent.Shadow.Offset = c.ShadowOffset;
                    }
                });

        public float ShadowBlur
        {
            get => (float)GetValue(ShadowBlurProperty);
            set
            {
                if (ShadowBlur == value) return;
                SetValue(ShadowBlurProperty, value);
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Default offset is Point(0, 2): no horizontal shift and 2 units on the Y axis.
        /// </summary>
        public static readonly BindableProperty ShadowOffsetProperty =
            BindableProperty.Create(nameof(ShadowOffset),
                typeof(Point), typeof(MaterialLoadingError),
                new Point(0, 2), BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c && c.HasShadow)
                    {
                        if (c.MyContent.Shadow == null)
                            c.MyContent.Shadow = new DropShadow();

                        c.MyContent.Shadow.Color = c.ShadowColor;
                        c.MyContent.Shadow.BlurRadius = c.ShadowBlur;
                        c.MyContent.Shadow.Offset = (Point)newVal;
                    }
                });

        public Point ShadowOffset
        {
            get => (Point)GetValue(ShadowOffsetProperty);
            set
            {
                if (ShadowOffset == value) return;
                SetValue(ShadowOffsetProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Message text goes straight to MyErrorMessage.Text; the default is null, so the label
        /// shows nothing from this property until it is set.
        /// </summary>
        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText),
                typeof(string), typeof(MaterialLoadingError),
                default(string), BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                    {
                        c.MyErrorMessage.Text = (string)newVal;
                    }
                });

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set
            {
                if (ErrorText == value) return;
                SetValue(ErrorTextProperty, value);
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// A null family, the default, is passed to the label unchanged once the property is set.
        /// </summary>
        public static readonly BindableProperty ErrorFontFamilyProperty =
            BindableProperty.Create(nameof(ErrorFontFamily),
                typeof(string), typeof(MaterialLoadingError),
                default(string), BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                    {
                        c.MyErrorMessage.FontFamily = (string)newVal;
                    }
                });

        public string ErrorFontFamily
        {
            get => (string)GetValue(ErrorFontFamilyProperty);
            set
            {
                if (ErrorFontFamily == value) return;
                SetValue(ErrorFontFamilyProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default 14, copied to the message label's FontSize.
        /// </summary>
        public static readonly BindableProperty ErrorFontSizeProperty =
            BindableProperty.Create(nameof(ErrorFontSize),
                typeof(double), typeof(MaterialLoadingError),
                14.0, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                    {
                        c.MyErrorMessage.FontSize = (double)newVal;
                    }
                });

        public double ErrorFontSize
        {
            get => (double)GetValue(ErrorFontSizeProperty);
            set
            {
                if (ErrorFontSize == value)
                    return;

                SetValue(ErrorFontSizeProperty, value);

                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ErrorTextColorProperty =
            BindableProperty.Create(nameof(ErrorTextColor),
                typeof(Color), typeof(MaterialLoadingError),
                Color.Black, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                        c.MyErrorMessage.TextColor = (Color)newVal;
                });

        public Color ErrorTextColor
        {
            get => (Color)GetValue(ErrorTextColorProperty);
            set
            {
                if (ErrorTextColor == value)
                    return;

                SetValue(ErrorTextColorProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Colours only the message label's background, not the card; default White.
        /// </summary>
        public static readonly BindableProperty ErrorBackgroundColorProperty =
            BindableProperty.Create(nameof(ErrorBackgroundColor),
                typeof(Color), typeof(MaterialLoadingError),
                Color.White, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                        c.MyErrorMessage.BackgroundColor = (Color)newVal;
                });

        public Color ErrorBackgroundColor
        {
            get => (Color)GetValue(ErrorBackgroundColorProperty);
            set
            {
                if (ErrorBackgroundColor == value)
                    return;

                SetValue(ErrorBackgroundColorProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text of the reload call-to-action label; Update(string, string) sets it together with
        /// ErrorText.
        /// </summary>
        public static readonly BindableProperty ReloadTextProperty =
            BindableProperty.Create(nameof(ReloadText),
                typeof(string), typeof(MaterialLoadingError),
                default(string), BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                    {
                        c.MyReloadText.Text = (string)newVal;
                    }
                });

        public string ReloadText
        {
            get => (string)GetValue(ReloadTextProperty);
            set
            {
                if (ReloadText == value) return;
                SetValue(ReloadTextProperty, value);
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Font family for the reload label, forwarded as is.
        /// </summary>
        public static readonly BindableProperty ReloadFontFamilyProperty =
            BindableProperty.Create(nameof(ReloadFontFamily),
                typeof(string), typeof(MaterialLoadingError),
                default(string), BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                    {
                        c.MyReloadText.FontFamily = (string)newVal;
                    }
                });

        public string ReloadFontFamily
        {
            get => (string)GetValue(ReloadFontFamilyProperty);
            set
            {
                if (ReloadFontFamily == value) return;
                SetValue(ReloadFontFamilyProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default 14, copied to the reload label's FontSize.
        /// </summary>
        public static readonly BindableProperty ReloadFontSizeProperty =
            BindableProperty.Create(nameof(ReloadFontSize),
                typeof(double), typeof(MaterialLoadingError),
                14.0, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                    {
                        c.MyReloadText.FontSize = (double)newVal;
                    }
                });

        public double ReloadFontSize
        {
            get => (double)GetValue(ReloadFontSizeProperty);
            set
            {
                if (ReloadFontSize == value)
                    return;

                SetValue(ReloadFontSizeProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default Black, copied to the reload label's TextColor.
        /// </summary>
        public static readonly BindableProperty ReloadTextColorProperty =
            BindableProperty.Create(nameof(ReloadTextColor),
                typeof(Color), typeof(MaterialLoadingError),
                Color.Black, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                        c.MyReloadText.TextColor = (Color)newVal;
                });

        public Color ReloadTextColor
        {
            get => (Color)GetValue(ReloadTextColorProperty);
            set
            {
                if (ReloadTextColor == value)
                    return;

                SetValue(ReloadTextColorProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The string is treated as a file name: each change builds a new file-based ImageSource
        /// for MyReloadIcon.
        /// </summary>
        public static readonly BindableProperty ReloadIconProperty =
            BindableProperty.Create(nameof(ReloadIcon),
                typeof(string), typeof(MaterialLoadingError),
                default(string), BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                    {
                        c.MyReloadIcon.Source = ImageSource.FromFile((string)newVal);
                    }
                });

        public string ReloadIcon
        {
            get => (string)GetValue(ReloadIconProperty);
            set
            {
                if (ReloadIcon == value) return;
                SetValue(ReloadIconProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the icon's HeightRequest is set, default 16; width is left to the image's own
        /// layout.
        /// </summary>
        public static readonly BindableProperty ReloadIconSizeProperty =
            BindableProperty.Create(nameof(ReloadIconSize),
                typeof(double), typeof(MaterialLoadingError),
                16.0, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                        c.MyReloadIcon.HeightRequest = (double)newVal;
                });

        public double ReloadIconSize
        {
            get => (double)GetValue(ReloadIconSizeProperty);
            set
            {
                if (ReloadIconSize == value)
                    return;

                SetValue(ReloadIconSizeProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Height of the loading indicator shown during a reload, default 18.
        /// </summary>
        public static readonly BindableProperty ReloadIndicatorSizeProperty =
            BindableProperty.Create(nameof(ReloadIndicatorSize),
                typeof(double), typeof(MaterialLoadingError),
                18.0, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                        c.MyReloadLoading.HeightRequest = (double)newVal;
                });

        public double ReloadIndicatorSize
        {
            get => (double)GetValue(ReloadIndicatorSizeProperty);
            set
            {
                if (ReloadIndicatorSize == value)
                    return;

                SetValue(ReloadIndicatorSizeProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicator colour, default DodgerBlue.
        /// </summary>
        public static readonly BindableProperty ReloadIndicatorColorProperty =
            BindableProperty.Create(nameof(ReloadIndicatorColor),
                typeof(Color), typeof(MaterialLoadingError),
                Color.DodgerBlue, BindingMode.TwoWay, default, (bindable, oldVal, newVal) =>
                {
                    if (bindable is MaterialLoadingError c)
                        c.MyReloadLoading.Color = (Color)newVal;
                });

        public Color ReloadIndicatorColor
        {
            get => (Color)GetValue(ReloadIndicatorColorProperty);
            set
            {
                if (ReloadIndicatorColor == value)
                    return;

                SetValue(ReloadIndicatorColorProperty, value);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Private busy flag shared by SetIsActing and the tap handler; it is not bindable, so it
        /// changes no child directly and only UpdateActingUI reads it to pick which fade to run.
        /// </summary>
        private bool IsActing
        {
            get => _isActing;
            set
            {
                if (_isActing == value)
                    return;

                _isActing = value;

                OnPropertyChanged();
            }
        }
        private bool _isActing;

        /// <summary>
        /// Holds the async reload callback supplied through Configure; it is null until then.
        /// </summary>
        private Func<Task> ActOnReload
        {
            get => _actOnReload;
            set
            {
                // Delegate equality compares target and method, so passing the same method bound
                // to the same object again raises no notification.
                if (Equals(ActOnReload, value))
                    return;

                _actOnReload = value;

                OnPropertyChanged();
            }
        }
        private Func<Task> _actOnReload;

        #endregion

        /// <summary>
        /// InitializeComponent creates the named XAML children that every property callback writes
        /// to.
        /// </summary>
        public MaterialLoadingError()
        {
            InitializeComponent();
        }
        

        /// <summary>
        /// Stores the reload callback; a later call replaces the earlier one, and passing null
        /// makes a tap only run the fade animations.
        /// </summary>
        public void Configure(Func<Task> actOnReload)
        {
            ActOnReload = actOnReload;
        }

        /// <summary>
        /// Work is posted to the main thread and not awaited, so height and visibility change after
        /// this method returns.
        /// </summary>
        public void Update(bool isVisible)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The view collapses by height as well as visibility: with InnerHeight 60, true
                // requests 60 and false requests 0.
                HeightRequest = isVisible ? InnerHeight : 0;

                IsVisible = isVisible;
            });
        }

        /// <summary>
        /// Goes through the public properties so their callbacks update both labels; a value equal
        /// to the current one changes nothing.
        /// </summary>
        public void Update(string text, string ctaText)
        {
            ErrorText = text;
            ReloadText = ctaText;
        }

        /// <summary>
        /// Lets outside code show or hide the busy state without a tap, for example while a first
        /// load runs.
        /// </summary>
        public void SetIsActing(bool isActing)
        {
            // The difference is taken before assigning, because the setter ignores equal values
            // and would otherwise give no way to tell whether to animate.
            var hasChanged = IsActing != isActing;

            IsActing = isActing;

            if (hasChanged)
                UpdateActingUI();
        }
        /// <summary>
        /// Runs a two-step fade on the main thread from the current IsActing value; the returned
        /// task is not awaited, so callers continue at once. Each step lasts animationDuration
        /// milliseconds, 150 by default, so a full swap takes about 300.
        /// </summary>
        private void UpdateActingUI(uint animationDuration = 150)
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (IsActing)
                {
                    // The message content fades out before the indicator is made visible, so the
                    // two never show at full opacity together.
                    await MyErrorContent.FadeTo(0, animationDuration);
                    MyReloadLoading.IsVisible = true;
                    await MyReloadLoading.FadeTo(1, animationDuration);
                }
                else
                {
                    // The indicator fades out first, then is hidden and its opacity held at 0 so
                    // the next busy phase fades in from transparent.
                    await MyReloadLoading.FadeTo(0, animationDuration);
                    MyReloadLoading.IsVisible = false;
                    MyReloadLoading.Opacity = 0;
                    await MyErrorContent.FadeTo(1, animationDuration);
                }
            });
        }

        /// <summary>
        /// Tap handler for the reload action. It is async void, so the event source does not wait
        /// for it, and it finishes the whole busy cycle itself.
        /// </summary>
        private async void HandleReloadTapped(object sender, EventArgs e)
        {
            // Taps while a reload is running are ignored, so the callback never runs twice at once
            // from this handler.
            if (IsActing)
                return;

            // Sets the flag directly rather than through SetIsActing, then animates
            // unconditionally, since the guard above already proved it was false.
            IsActing = true;

            UpdateActingUI();

            try
            {
                // With no callback configured the indicator simply fades in and straight back out.
                if (ActOnReload != null)
                    await ActOnReload();
            }
            catch (Exception ex)
            {
                // Any exception from the reload is written to debug output and swallowed, which
                // guarantees the busy state below is always cleared.
                System.Diagnostics.Debug.WriteLine(ex);
            }

            // Cleared after the await, so a reload that never completes leaves the view busy and
            // further taps ignored.
            IsActing = false;

            UpdateActingUI();
        }
    }
}
