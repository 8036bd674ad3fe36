/*
 * Holds one account's display state for data binding: each setter stores a new value and raises
 * PropertyChanged only when the value differs, and three read-only properties turn the stored
 * amount and expiration date into display strings. The setters for ExpirationDate and Amount also
 * announce the formatted properties computed from them, so bound views re-read those as well.
 * ApplyLocalization replaces the template used for the expiration message and raises no
 * notification of its own.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using NGettext;
using Veltalix.Model.Core;

namespace TalvoTia.ViewModel
{
    public class DisplayAccount : LocalizableElement, INotifyPropertyChanged
    {
        #region Fields
        string _id;
        string _productId;
        string _name;
        DateTime _expirationDate;
        decimal _amount;
        bool _hasCampaign;
        string _campaignName;
        #endregion

        #region Properties
        public string Id {
            get { return _id; }
            set
            {
                // The static String.Equals compares by value and accepts nulls, so assigning the
                // same text, or null over null, returns without raising PropertyChanged.
                if (String.Equals(_id, value)) return;
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string ProductId {
            get { return _productId; }
            set
            {
                if (String.Equals(_productId, value)) return;
                _productId = value;
                OnPropertyChanged(nameof(ProductId));
            }
        }

        public string Name {
            get { return _name; }
            set
            {
                if (String.Equals(_name, value)) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public DateTime ExpirationDate {
            get { return _expirationDate; }
            set
            {
                // The two formatted properties are built from this field, so they are announced
                // along with ExpirationDate; without that, bound labels would keep showing the old
                // date.
                if (DateTime.Equals(_expirationDate, value)) return;
                _expirationDate = value;
                OnPropertyChanged(nameof(FormattedExpirationDate));
                OnPropertyChanged(nameof(FormattedExpirationMessage));
                OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        public decimal Amount {
            get { return _amount; }
            set
            {
                if (Decimal.Equals(_amount, value)) return;
                _amount = value;
                // FormattedAmount is computed from Amount, so it is announced here to make bound
                // views refresh it.
                OnPropertyChanged(nameof(FormattedAmount));
                OnPropertyChanged(nameof(Amount));
            }
        }

        public bool HasCampaign {
            get { return _hasCampaign; }
            set
            {
                if (_hasCampaign == value) return;
                _hasCampaign = value;
                OnPropertyChanged(nameof(HasCampaign));
            }
        }

        public string CampaignName {
            get { return _campaignName; }
            set
            {
                if (String.Equals(_campaignName, value)) return;
                _campaignName = value;
                OnPropertyChanged(nameof(CampaignName));
            }
        }
        #endregion

        #region Computed Properties
        public string FormattedAmount {
            // Two decimals in the current culture, then a euro sign. For example, 12.5 gives
            // "12.50 €" under an English culture and "12,50 €" under an Italian one.
            get { return $"{Amount.ToString("0.00", CultureInfo.CurrentCulture)} €"; }
        }
        public string FormattedExpirationDate {
            // No culture is passed, so the current culture is used, and the "/" in a custom format
            // becomes that culture's date separator.
            get { return $"{ExpirationDate.ToString("dd/MM/yyyy")}"; }
        }
        public string FormattedExpirationMessage {
            // The formatted date fills the {0} slot of whichever template
            // _localizedExpirationFormat holds at read time.
            get { return String.Format(_localizedExpirationFormat, FormattedExpirationDate); }
        }
        #endregion

        /// <summary>
        /// This is the template until ApplyLocalization replaces it, so text read before
        /// localization carries the leading asterisk.
        /// </summary>
        string _localizedExpirationFormat = "*Valido fino al {0}";
        #region Localization
        public void ApplyLocalization(ICatalog catalog)
        {
            // Only the template is swapped, and no PropertyChanged is raised, so views pick up the
            // new text on their next read of FormattedExpirationMessage.
            _localizedExpirationFormat = catalog.GetString("Valido fino al {0}");
        }
        #endregion

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call does nothing when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
