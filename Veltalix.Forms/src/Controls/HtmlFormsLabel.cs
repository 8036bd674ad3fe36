/*
 * A Label that always renders its Text as HTML, set once in the constructor; the HtmlText and
 * HtmlFontFamily bindable properties are copied into the base Text and FontFamily each time their
 * value changes, so a binding on HtmlText drives what is shown.
 */
using Xamarin.Forms;

namespace Veltalix.Forms.Controls
{
    /// <summary>
    /// A label showing simple HTML (bold, links, line breaks); the font families apply to plain and
    /// bold text.
    /// </summary>
    public class HtmlFormsLabel : Label
    {
        /// <summary>
        /// The copy runs one way only: setting Text directly leaves HtmlText holding its old value,
        /// and a null HtmlText clears the label.
        /// </summary>
        public static readonly BindableProperty HtmlTextProperty = BindableProperty.Create(nameof(HtmlText), typeof(string), typeof(HtmlFormsLabel), null,
            propertyChanged: (b, o, n) => ((HtmlFormsLabel)b).Text = (string)n);

        public static readonly BindableProperty HtmlFontFamilyProperty = BindableProperty.Create(nameof(HtmlFontFamily), typeof(string), typeof(HtmlFormsLabel), null,
            propertyChanged: (b, o, n) => ((HtmlFormsLabel)b).FontFamily = (string)n);

        public static readonly BindableProperty HtmlFontBoldFamilyProperty = BindableProperty.Create(nameof(HtmlFontBoldFamily), typeof(string), typeof(HtmlFormsLabel), null);

        public static readonly BindableProperty LinkColorProperty = BindableProperty.Create(nameof(LinkColor), typeof(Color), typeof(HtmlFormsLabel), Color.Default);

        public string HtmlText { get => (string)GetValue(HtmlTextProperty); set => SetValue(HtmlTextProperty, value); }

        public string HtmlFontFamily { get => (string)GetValue(HtmlFontFamilyProperty); set => SetValue(HtmlFontFamilyProperty, value); }

        public string HtmlFontBoldFamily { get => (string)GetValue(HtmlFontBoldFamilyProperty); set => SetValue(HtmlFontBoldFamilyProperty, value); }

        public Color LinkColor { get => (Color)GetValue(LinkColorProperty); set => SetValue(LinkColorProperty, value); }

        public HtmlFormsLabel()
        {
            // Set here, so every text copied in from HtmlText is rendered as HTML, not shown with
            // its tags.
            TextType = TextType.Html;
        }
    }
}
