/*
 * Formats numbers as text with a comma as the decimal mark, with or without a euro sign, and with
 * dots grouping thousands.
 */
using System;
using System.Globalization;

namespace Veltalix.Forms.Extensions
{
    public static class NumberExtensions
    {
        /// <summary>
        /// Formats with two decimals in the current culture, then turns any dot into a comma.
        /// Example: 1234.5 gives "1234,50". No thousands grouping is added.
        /// </summary>
        public static string ToMoneyFormattedString(this decimal number)
        {
            return $"{number:0.00}".Replace(".", ",");
        }
        /// <summary>
        /// Appends "€" directly with no space, for example "1234,50€".
        /// </summary>
        public static string ToMoneyFormattedStringWithCurrency(this decimal number)
        {
            return $"{number.ToMoneyFormattedString()}€";
        }

        public static string ToMoneyFormattedString(this double number)
        {
            return $"{number:0.00}".Replace(".", ",");
        }
        public static string ToMoneyFormattedStringWithCurrency(this double number)
        {
            return $"{number.ToMoneyFormattedString()}€";
        }

        /// <summary>
        /// A new NumberFormatInfo with "." grouping and zero decimals makes "N" print 1234567 as
        /// "1.234.567".
        /// </summary>
        public static string withThousandSeparatorFormatted(this int inputIntegerDigits)
        {
            var format = new NumberFormatInfo();
            format.NumberGroupSeparator = ".";
            format.NumberDecimalDigits = 0;
            return inputIntegerDigits.ToString("N", format);
        }

        public static string withThousandSeparatorFormatted(this decimal inputIntegerDigits)
        {
            // Icelandic culture supplies the dot grouping and comma decimals, and unlike the int
            // overload it shows two decimal digits (ICU's data for that culture says three).
            return inputIntegerDigits.ToString("N2", new CultureInfo("is-IS"));
        }
    }
}
