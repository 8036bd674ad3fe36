/*
 * Defines a StackLayout-based view with three string bindable properties; each CLR wrapper ignores
 * ordinal-equal assignments, otherwise stores the value and raises a change notification, and the
 * constructor loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreMapListCell : StackLayout
    {
        /// <summary>
        /// Registered with no default value, so Title reads null until something sets it.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            "Title",
            typeof(string),
            typeof(StoreMapListCell)
        );

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                // Ordinal comparison: "Cafe" and "cafe" differ and update, while reassigning
                // identical text returns early with no notification.
                if (string.Equals(Title, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(TitleProperty, value);
                // Raised after SetValue, so handlers reading Title already see the new value.
                OnPropertyChanged(nameof(Title));
            }
        }

        public static readonly BindableProperty CategoryNameProperty = BindableProperty.Create(
            "CategoryName",
            typeof(string),
            typeof(StoreMapListCell)
        );

        public string CategoryName
        {
            get => (string)GetValue(CategoryNameProperty);
            set
            {
                if (string.Equals(CategoryName, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(CategoryNameProperty, value);
                OnPropertyChanged(nameof(CategoryName));
            }
        }


        /// <summary>
        /// Holds ready-made display text; this view does no distance formatting itself.
        /// </summary>
        public static readonly BindableProperty DistanceStringProperty = BindableProperty.Create(
            "DistanceString",
            typeof(string),
            typeof(StoreMapListCell)
        );

        public string DistanceString
        {
            get => (string)GetValue(DistanceStringProperty);
            set
            {
                if (string.Equals(DistanceString, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(DistanceStringProperty, value);
                OnPropertyChanged(nameof(DistanceString));
            }
        }

        public StoreMapListCell()
        {
            // Builds the child views declared in the XAML; it must run before any child element is
            // accessed.
            InitializeComponent();
        }
    }
}
