/*
 * Counts a user's completed payments on the device and reports that count through a Surveyor
 * custom parameter. The count, the pending voucher and the last report time live in memory and are
 * persisted as one JSON blob in Preferences. Hydrate must run before the handlers, or the next
 * persist overwrites stored values with defaults. A created voucher stays pending until the home
 * screen is presented, which counts it, or until it is deleted, which discards it.
 */
using Veltalix.Forms.Service.Core;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;

namespace TalvoTia.Model
{
    public class PaymentHistoric
    {
        private class State
        {
            public int NumberOfPayments { get; set; }
            public string LastUnreportedVoucher { get; set; }
            public DateTime LastHistoryReport { get; set; }
        }

        private Surveyor Surveyor { get; }

        private int NumberOfPayments { get; set; }
        private string LastUnreportedVoucher { get; set; }
        private DateTime LastHistoryReport { get; set; }

        private const string HistoricKey = "HISTORIC";

        public PaymentHistoric(Surveyor surveyor)
        {
            Surveyor = surveyor;
        }

        public void Hydrate()
        {
            var serializedState = Preferences.Get(HistoricKey, null);
            if (serializedState == null)
            {
                NumberOfPayments = 0;
                LastUnreportedVoucher = null;
                // MinValue never shares a date with today, so the first ChanceToReportPayments
                // after a fresh start reports.
                LastHistoryReport = DateTime.MinValue;
            }
            else
            {
                var state = JsonConvert.DeserializeObject<State>(serializedState);
                NumberOfPayments = state.NumberOfPayments;
                LastUnreportedVoucher = state.LastUnreportedVoucher;
                LastHistoryReport = state.LastHistoryReport;
            }
        }

        public void Dehydrate()
        {
            var state = new State
            {
                NumberOfPayments = NumberOfPayments,
                LastHistoryReport = LastHistoryReport,
                LastUnreportedVoucher = LastUnreportedVoucher
            };

            var serializedState = JsonConvert.SerializeObject(state);
            
            Preferences.Set(HistoricKey, serializedState);
        }

        public void HandleVoucherCreated(string voucherId)
        {
            // A voucher still pending when a new one is created counts as paid. Example: creating
            // A and then B gives one payment, with B pending.
            if (LastUnreportedVoucher != null)
            {
                NumberOfPayments += 1;
            }

            LastUnreportedVoucher = voucherId;

            Dehydrate();
        }

        public void Forget()
        {
            // Only the stored entry changes. The in-memory counters stay as they are, and the next
            // Dehydrate writes them back.
            Preferences.Set(HistoricKey, null);
        }

        public void HandleVoucherDeleted(string voucherId)
        {
            // Called when the user has deleted her voucher.
            // We do not count her payment.
            if (LastUnreportedVoucher == voucherId)
            {
                LastUnreportedVoucher = null;
                Dehydrate();
            }
        }

        public void HandleHomePresented()
        {
            // Nothing is persisted when no voucher is pending. Otherwise ChanceToReportPayments
            // saves the new count.
            if (LastUnreportedVoucher != null)
            {
                NumberOfPayments += 1;
                LastUnreportedVoucher = null;

                ChanceToReportPayments(mustForce: false);
            }
         }

        public void ChanceToReportPayments(bool mustForce)
        {
            // Reports at most once per local calendar day unless forced, and persists in every
            // case. Example: last report yesterday at 23:50 and now 00:05, so the dates differ and
            // it reports.
            if (mustForce || LastHistoryReport.Date != DateTime.Now.Date)
            {
                LastHistoryReport = DateTime.Now;
                Surveyor.SetCustomParameter("paymentCount", NumberOfPayments);
            }

            Dehydrate();
        }
    }
}
