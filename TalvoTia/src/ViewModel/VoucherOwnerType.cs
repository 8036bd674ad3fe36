/*
 * Tells whether a voucher belongs to a store or an online service.
 */
namespace TalvoTia.ViewModel
{
    public enum VoucherOwnerType
    {
        Store,
        OnlineService
    }
}
