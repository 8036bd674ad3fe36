/*
 * A Xamarin.Forms list cell exposing four string bindable properties (category, store, amount and
 * date text) for its XAML layout to show. The constructor loads the compiled layout and sets the
 * layout's binding context to the cell itself. Bindings inside the layout then resolve against
 * these properties, while the cell's own BindingContext stays free for the list item.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionCell : ViewCell
    {
        /// <summary>
        /// TwoWay as the default mode lets a binding on the cell write values set here back to the
        /// bound item.
        /// </summary>
        public static readonly BindableProperty CategoryNameProperty = BindableProperty.Create("CategoryName", typeof(string), typeof(TransactionCell), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty StoreNameProperty = BindableProperty.Create("StoreName", typeof(string), typeof(TransactionCell), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty AmountTextProperty = BindableProperty.Create("AmountText", typeof(string), typeof(TransactionCell), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty DateTextProperty = BindableProperty.Create("DateText", typeof(string), typeof(TransactionCell), default(string), BindingMode.TwoWay);

        public string CategoryName
        {
            get => (string)GetValue(CategoryNameProperty);
            set
            {
                // Ordinal comparison counts values differing only in case as changes; null equals
                // null, so a repeated null returns early.
                if (string.Equals(CategoryName, value, StringComparison.Ordinal))
                    return;
                SetValue(CategoryNameProperty, value);
                // With no argument, the caller's member name, here "CategoryName", is raised.
                OnPropertyChanged();
            }
        }

        public string StoreName
        {
            get => (string)GetValue(StoreNameProperty);
            set
            {
                if (string.Equals(StoreName, value, StringComparison.Ordinal))
                    return;
                SetValue(StoreNameProperty, value);
                OnPropertyChanged();
            }
        }

        public string AmountText
        {
            get => (string)GetValue(AmountTextProperty);
            set
            {
                if (string.Equals(AmountText, value, StringComparison.Ordinal))
                    return;
                SetValue(AmountTextProperty, value);
                OnPropertyChanged();
            }
        }

        public string DateText
        {
            get => (string)GetValue(DateTextProperty);
            set
            {
                if (string.Equals(DateText, value, StringComparison.Ordinal))
                    return;
                SetValue(DateTextProperty, value);
                OnPropertyChanged();
            }
        }

        public TransactionCell()
        {
            InitializeComponent();
            // Only the container is rebound.
            LayoutContainer.BindingContext = this;
        }
    }
}
