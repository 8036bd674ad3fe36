/*
 * Holds what one carousel entry shows for a retailer: image, names, distance, web address, margin
 * and tap command. The PropertyChanged attribute weaves change notification into each
 * auto-property.
 */
using Veltalix.Forms.ViewModel;
using PropertyChanged;
using Xamarin.Forms;

namespace TalvoTia.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class DisplayStoreCarouselItem
    {
        public ImageSource ImageSource { get; set; }
        public string CategoryName { get; set; }
        public string Title { get; set; }
        public double DistanceKm { get; set; }
        /// <summary>
        /// Distance is text kept apart from DistanceKm, and nothing here keeps the two in step.
        /// </summary>
        public string Distance { get; set; }
        public string RetailerWebSiteUrl { get; set; }
        public bool IsOnlineRetailer { get; set; }

        public DisplayRetailer Retailer { get; set; }

        public Thickness CustomMargin { get; set; }

        public Command TapCommand { get; set; }
    }
}
