using Plugin.StoreReview;
using Veltalix.Forms.Service.Core;

namespace TalvoTia.Service
{
    /// <summary>
    /// Asks the app store to show its review prompt.
    /// </summary>
    public class StoreReviewer : Reviewer
    {
        public void RequestReview()
        {
            CrossStoreReview.Current.RequestReview();
        }
    }
}
