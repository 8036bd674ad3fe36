/*
 * List item whose only data of its own is a Height, with change notification woven in.
 */
using Veltalix.Forms.ViewModel;
using PropertyChanged;

namespace TalvoTia.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class DisplaySpacingRow : DisplayListItem
    {
        public double Height { get; set; }
    }
}
