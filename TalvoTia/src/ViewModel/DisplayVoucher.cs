/*
 * Voucher data whose read-only properties turn Amount and Code into display text.
 */
using System.Globalization;
using PropertyChanged;

namespace TalvoTia.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class DisplayVoucher
    {
        public string OwnerFullName { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// Always two decimals with the current culture's separator plus a euro suffix, e.g. 12.5
        /// gives "12.50 €" or "12,50 €".
        /// </summary>
        public string FormattedAmount
        {
            get
            {
                return string.Format("{0} €", Amount.ToString("0.00", CultureInfo.CurrentCulture));
            }
        }

        public string Code { get; set; }

        /// <summary>
        /// Cuts Code into groups of four, each prefixed by a space, e.g. "ABCDEFGHIJ" gives " ABCD
        /// EFGH IJ"; a null Code gives an empty string.
        /// </summary>
        public string FormattedCode
        {
            get
            {
                var result = string.Empty;
                var remaining = this.Code;
                while (remaining != null)
                {
                    string group;
                    if (remaining.Length >= 4)
                    {
                        group = remaining.Substring(0, 4);
                        remaining = remaining.Substring(4, remaining.Length - 4);
                    }
                    else
                    {
                        group = remaining;
                        remaining = null;
                    }

                    result += " " + group; 

                }

                return result;

            }
        }
    }
}
