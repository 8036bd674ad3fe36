using System.Text.RegularExpressions;

namespace Veltalix.Core.Extension
{
    public static class StringExtensions
    {
        /// <summary>
        /// One "@" between a non-empty local part and a domain with at least one dot, no spaces.
        /// </summary>
        public static bool IsValidEmail(this string text) =>
            Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }
}
