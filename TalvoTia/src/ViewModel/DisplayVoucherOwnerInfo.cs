/*
 * Plain data describing a voucher owner, made of identifier, category, name, address and owner
 * type, with change notification woven in by PropertyChanged.
 */
using PropertyChanged;

namespace TalvoTia.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class DisplayVoucherOwnerInfo
    {
        public string Id { get; set; }

        public string Category { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public VoucherOwnerType Type { get; set; }
    }
}
