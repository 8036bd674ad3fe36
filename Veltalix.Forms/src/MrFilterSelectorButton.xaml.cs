/*
 * A Xamarin.Forms view that exposes four bindable properties and copies each new value into the
 * elements declared in its XAML. Text and ButtonTextStyle go to ButtonTextLabel, ButtonViewStyle
 * goes to ButtonView, and ExternalMargin becomes this view's own Padding. The static change
 * callbacks fire on every value change, whether it comes from the property setters, a binding or a
 * style. InitializeComponent in the constructor creates the named children, so it must run before
 * any callback touches them.
 */
using System;
using Veltalix.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace Veltalix.Forms
{
    public partial class MrFilterSelectorButton : ContentView
    {
        /// <summary>
        /// The default "" never reaches the label, because propertyChanged is not raised for a
        /// default value. The label shows its XAML text until Text is first assigned.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MrFilterSelectorButton), "",
                propertyChanged: OnTextChanged);

        /// <summary>
        /// The default of 8 horizontal and 10 vertical is likewise not applied to Padding until
        /// ExternalMargin is set.
        /// </summary>
        public static BindableProperty ExternalMarginProperty =
            BindableProperty.Create(nameof(ExternalMargin), typeof(Thickness), typeof(MrFilterSelectorButton),
                new Thickness(8, 10), propertyChanged: OnExternalMarginChanged);

        public static BindableProperty ButtonViewStyleProperty =
            BindableProperty.Create(nameof(ButtonViewStyle), typeof(Style), typeof(MrFilterSelectorButton),
                propertyChanged: OnButtonViewStyleChanged);

        public static BindableProperty ButtonTextStyleProperty =
            BindableProperty.Create(nameof(ButtonTextStyle), typeof(Style), typeof(MrFilterSelectorButton),
                propertyChanged: OnButtonTextStyleChanged);


        public string Text
        {
            get => (string) GetValue(TextProperty);
            set
            {
                // The comparison is ordinal and case-sensitive, so "Apply" and "apply" count as
                // different and cause an update.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                // CallerMemberName makes the raised property name "Text".
                OnPropertyChanged();
            }
        }

        public Thickness ExternalMargin
        {
            get => (Thickness) GetValue(ExternalMarginProperty);
            set
            {
                if (ExternalMargin == value)
                    return;

                SetValue(ExternalMarginProperty, value);
                OnPropertyChanged();
            }
        }

        public Style ButtonViewStyle
        {
            get => (Style) GetValue(ButtonViewStyleProperty);
            set
            {
                // The static Equals accepts null on either side, so clearing an already null style
                // returns early.
                if (Equals(ButtonViewStyle, value))
                    return;

                SetValue(ButtonViewStyleProperty, value);
                OnPropertyChanged();
            }
        }

        public Style ButtonTextStyle
        {
            get => (Style) GetValue(ButtonTextStyleProperty);
            set
            {
                if (Equals(ButtonTextStyle, value))
                    return;

                SetValue(ButtonTextStyleProperty, value);
                OnPropertyChanged();
            }
        }


        public MrFilterSelectorButton()
        {
            InitializeComponent();
        }


        private static void OnTextChanged(BindableObject bindable, object oldVal, object newVal)
        {
            if (bindable is MrFilterSelectorButton view)
            {
                // A null value fails this pattern, so the label keeps its previous text.
                if (newVal is string text)
                {
                    view.ButtonTextLabel.Text = text;
                }
            }
        }

        private static void OnExternalMarginChanged(BindableObject bindable, object oldVal, object newVal)
        {
            if (bindable is MrFilterSelectorButton view)
            {
                // Thickness is a struct, so the else branch runs only for a null or non-Thickness
                // value, and it resets Padding to zero.
                if (newVal is Thickness thickness)
                {
                    // Applying the margin as Padding leaves the space inside this view, around
                    // ButtonView.
                    view.Padding = thickness;
                }
                else
                    view.Padding = new Thickness(0);
            }
        }

        private static void OnButtonViewStyleChanged(BindableObject bindable, object oldVal, object newVal)
        {
            if (bindable is MrFilterSelectorButton view)
            {
                // A null style removes the explicit style from ButtonView.
                if (newVal is Style style)
                {
                    view.ButtonView.Style = style;
                }
                else
                    view.ButtonView.Style = null;
            }
        }

        private static void OnButtonTextStyleChanged(BindableObject bindable, object oldVal, object newVal)
        {
            if (bindable is MrFilterSelectorButton view)
            {
                if (newVal is Style style)
                {
                    // A null style removes the explicit style from ButtonTextLabel.
                    view.ButtonTextLabel.Style = style;
                }
                else
                    view.ButtonTextLabel.Style = null;
            }
        }
    }
}
