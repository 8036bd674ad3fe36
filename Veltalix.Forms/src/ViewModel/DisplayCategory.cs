/*
 * Holds a category's identifiers, names and two icon variants for display, with change
 * notification added by the PropertyChanged attribute.
 */
using System;
using PropertyChanged;
using Xamarin.Forms;

namespace Veltalix.Forms.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class DisplayCategory
    {
        public string Id { get; set; }
        public string InvariantName { get; set; }

        public string LocalizedName { get; set; }
        public string RetailerIdEquatable { get; set; }

        public ImageSource Icon { get; set; }
        public ImageSource OutlineIcon { get; set; }

        /// <summary>
        /// Uses the current culture and throws if LocalizedName is null.
        /// </summary>
        public string UppercaseLocalizedName => LocalizedName.ToUpper();
    }
}
