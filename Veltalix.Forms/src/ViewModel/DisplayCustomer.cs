/*
 * Presents a customer's name and email for display; internal setters keep assignment inside this
 * assembly.
 */
using System.Linq;
using PropertyChanged;

namespace Veltalix.Forms.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class DisplayCustomer
    {
        public string Id { get; internal set; }
        public string Email { get; internal set; }

        public string FirstName { get; internal set; }
        public string LastName { get; internal set; }

        public string FullName => $"{FirstName} {LastName}";

        /// <summary>
        /// A null name part drops out, so "ada" with a null LastName gives "A".
        /// </summary>
        public string Initials => string.Format("{0}{1}", FirstName?.FirstOrDefault(), LastName?.FirstOrDefault())
                                        .ToUpper();
    }
}
