namespace Veltalix.Forms.Model.Core
{
    /// <summary>
    /// The filters of a store search; each app's retailer provider reads its own filter type.
    /// </summary>
    public interface RetailerSearchFilters
    {
    }
}
