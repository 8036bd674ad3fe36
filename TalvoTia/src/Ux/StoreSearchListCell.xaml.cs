/*
 * A stack-layout list cell with three bindable string properties (title, category name and
 * distance text) for its XAML to show. Each CLR setter ignores a value that is ordinally equal to
 * the current one, then stores it through the bindable-property system and raises a change notice.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreSearchListCell : StackLayout
    {
        /// <summary>
        /// Registered with a null default, so an unset cell reads Title as null.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
        "Title", typeof(string), typeof(StoreSearchListCell), default(string));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                // Ordinal, case-sensitive comparison, so "Cafe" and "cafe" count as different;
                // writing null over null returns early.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                    return;

                SetValue(TitleProperty, value);
                // CallerMemberName supplies "Title". XAML bindings go through TitleProperty rather
                // than this setter, so they skip this check and call.
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty CategoryNameProperty =
            BindableProperty.Create(
        "CategoryName", typeof(string), typeof(StoreSearchListCell), default(string));

        public string CategoryName
        {
            get { return (string)GetValue(CategoryNameProperty); }
            set
            {
                if (string.Equals(CategoryName, value, StringComparison.Ordinal))
                    return;

                SetValue(CategoryNameProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty DistanceStringProperty =
            BindableProperty.Create(
                "DistanceString", typeof(string), typeof(StoreSearchListCell), default(string));
        
        public string DistanceString
        {
            get { return (string)GetValue(DistanceStringProperty); }
            set
            {
                if (string.Equals(DistanceString, value, StringComparison.Ordinal))
                    return;

                SetValue(DistanceStringProperty, value);
                OnPropertyChanged();
            }
        }

        public StoreSearchListCell()
        {
            // Builds the XAML-compiled child elements; they exist only after this call.
            InitializeComponent();
        }
    }
}
