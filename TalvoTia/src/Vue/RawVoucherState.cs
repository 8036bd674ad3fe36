/*
 * Immutable wrapper holding one DisplayVoucherOwnerInfo, set only through its constructor.
 */
using TalvoTia.ViewModel;

namespace TalvoTia.Vue
{
    public readonly struct RawVoucherState
    {
        public DisplayVoucherOwnerInfo VoucherInfo { get; }

        public RawVoucherState(DisplayVoucherOwnerInfo voucherInfo)
        {
            VoucherInfo = voucherInfo;
        }
    }
}
