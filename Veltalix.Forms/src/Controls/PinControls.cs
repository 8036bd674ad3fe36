/*
 * Keypad, PIN dots and confirm button built on the keypad presenter bases: the keypad reports each
 * tapped key through ActOnKeyPressed, and the display and button are driven from outside through
 * their Update overrides, so the three share no state here.
 */
using System.Linq;
using NGettext;
using Xamarin.Forms;

namespace Veltalix.Forms.Controls
{
    /// <summary>
    /// The PIN keys: digits 0-9 and backspace, which sends "X".
    /// </summary>
    public class PinKeypad : KeypadPresenter
    {
        public PinKeypad()
        {
            var keys = new Grid { RowSpacing = 8, ColumnSpacing = 8 };
            // Twelve cells read row by row into three rows of digits plus a bottom row; the null
            // cell leaves the bottom-left slot empty so 0 sits under 8.
            var labels = new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", null, "0", "X" };

            for (var index = 0; index < labels.Length; index++)
            {
                if (labels[index] is string key)
                {
                    // key is a fresh variable on each pass, so each handler sends its own key;
                    // backspace shows an arrow glyph but still sends X.
                    var button = new Button { Text = key == "X" ? "⌫" : key, BackgroundColor = Color.Transparent, FontSize = 24 };
                    button.SetBinding(Button.TextColorProperty, new Binding(nameof(KeypadColor), source: this));
                    button.Clicked += (sender, e) => ActOnKeyPressed?.Invoke(key);
                    // Column is index mod 3 and row is index div 3: X at index 11 goes to column
                    // 2, row 3.
                    keys.Children.Add(button, index % 3, index / 3);
                }
            }

            AbsoluteLayout.SetLayoutBounds(keys, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(keys, AbsoluteLayoutFlags.All);
            Children.Add(keys);
        }
    }

    /// <summary>
    /// Five dots, filled for each PIN digit typed.
    /// </summary>
    public class PinKeypadDisplay : KeypadDisplayPresenter
    {
        private const int PinLength = 5;

        private Label Dots { get; } = new Label { FontSize = 24, HorizontalTextAlignment = TextAlignment.Center };

        public PinKeypadDisplay()
        {
            Dots.SetBinding(Label.TextColorProperty, new Binding(nameof(DisplayColor), source: this));
            AbsoluteLayout.SetLayoutBounds(Dots, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(Dots, AbsoluteLayoutFlags.All);
            Children.Add(Dots);
            Update(string.Empty);
        }

        public void Clean() => Update(string.Empty);

        public override void Update(string pin)
        {
            // A null pin counts as none typed. For "12" the dots read ●●○○○; anything past five
            // digits still shows five filled dots.
            var typed = pin?.Length ?? 0;
            Dots.Text = string.Concat(Enumerable.Range(0, PinLength).Select(index => index < typed ? "●" : "○"));
        }
    }

    /// <summary>
    /// The keypad's confirm button, enabled while the typed value can be confirmed.
    /// </summary>
    public class VeltalixKeypadCta : KeypadCtaPresenter
    {
        public override void Update(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Its text is set by the page that holds it.
        /// </summary>
        public override void ApplyLocalization(ICatalog catalog)
        {
        }
    }
}
