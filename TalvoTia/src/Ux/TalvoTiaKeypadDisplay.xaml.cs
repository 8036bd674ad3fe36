/*
 * Fills the keypad display's four labels from the current input: the integer digits with thousand
 * separators, the decimal separator, the typed decimal digits, and padding zeros that fill the
 * decimal part out to two places.
 */
using System.Globalization;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Xamarin.Forms;

namespace TalvoTia.Ux
{
    public partial class TalvoTiaKeypadDisplay : KeypadDisplayPresenter
    {
        public TalvoTiaKeypadDisplay()
        {
            InitializeComponent();
        }

        public override void Update(int inputIntegerDigits, string inputDecimalSeparator, string userInputDecimalDigits)
        {
            DisplayIntegerDigits.Text = inputIntegerDigits.withThousandSeparatorFormatted();
            InputDecimalSeparator.Text = inputDecimalSeparator;
            UserInputDecimalDigits.Text = userInputDecimalDigits;
            PaddingDecimalDigits.Text = GetPaddingDecimalDigits(inputDecimalSeparator, userInputDecimalDigits);
        }

        /// <summary>
        /// Formats digits without group separators, independent of the device culture.
        /// </summary>
        string GetDisplayIntegerDigits(int inputIntegerDigits)
        {
            return inputIntegerDigits.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns zeros that bring the typed decimals to two places. It returns "00" when only the
        /// separator is set or the digits are empty, and "0" after one digit, so typing "5" shows 5
        /// then 0. It returns null when both inputs are null or two or more digits exist.
        /// </summary>
        public string GetPaddingDecimalDigits(string inputDecimalSeparator, string userInputDecimalDigits)
        {
            string paddingDecimalDigits = null;

            if (userInputDecimalDigits == null && inputDecimalSeparator == null)
            {
                paddingDecimalDigits = null;
            }
            else if (userInputDecimalDigits == null && inputDecimalSeparator != null)
            {
                paddingDecimalDigits = "00";
            }
            else if (userInputDecimalDigits.Length == 0)
            {
                paddingDecimalDigits = "00";
            }
            else if (userInputDecimalDigits.Length == 1)
            {
                paddingDecimalDigits = "0";
            }

            return paddingDecimalDigits;
        }
    }
}
