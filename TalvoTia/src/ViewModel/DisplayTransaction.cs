/*
 * Plain data for one transaction, made of category, decimal amount, timestamp and retailer name,
 * with change notification woven in by PropertyChanged.
 */
using System;
using Veltalix.Forms.ViewModel;
using PropertyChanged;

namespace TalvoTia.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class DisplayTransaction
    {
        public DisplayCategory Category { get; set; }

        public decimal Amount { get; set; }

        public DateTime Timestamp { get; set; }

        public string RetailerName { get; set; }
    }
}
