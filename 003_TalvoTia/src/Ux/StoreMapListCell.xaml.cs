using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreMapListCell : StackLayout
    {
        /// <summary>
        /// The registered name "Title" matches the CLR property so bindings by name resolve to it.
        /// No default is given, so the value starts as null.
        /// </summary>
        public static readonly BindableProperty TitlePoperty = BindableProperty.Create(
            "Title",
            typeof(string),
            typeof(StoreMapListCell)
        );

        public string Title
        {
            get => (string)GetValue(TitlePoperty);
            set
            {
                // The comparison is ordinal, so a value differing only in case still counts as a
                // change. Equal values, including null to null, return before SetValue and raise
                // no notification.
                if (string.Equals(Title, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(TitlePoperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public static readonly BindableProperty CategoryNamePoperty = BindableProperty.Create(
            "CategoryName",
            typeof(string),
            typeof(StoreMapListCell)
        );

        public string CategoryName
        {
            get => (string)GetValue(CategoryNamePoperty);
            set
            {
                // Same ordinal no-op guard as Title.
                if (string.Equals(CategoryName, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(CategoryNamePoperty, value);
                OnPropertyChanged(nameof(CategoryName));
            }
        }


        public static readonly BindableProperty DistanceStringPoperty = BindableProperty.Create(
            "DistanceString",
            typeof(string),
            typeof(StoreMapListCell)
        );

        public string DistanceString
        {
            get => (string)GetValue(DistanceStringPoperty);
            set
            {
                // Same ordinal no-op guard as Title.
                if (string.Equals(DistanceString, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(DistanceStringPoperty, value);
                OnPropertyChanged(nameof(DistanceString));
            }
        }

        public StoreMapListCell()
        {
            InitializeComponent();
        }
    }
}
