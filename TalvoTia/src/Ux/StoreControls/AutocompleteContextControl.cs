/*
 * The constructor builds the header, the entry and the results list with Italian default texts.
 * Configure then wires the caller's handlers, ApplyLocalization replaces the texts, and SetText,
 * SetItems and SetPlaceholder push the search state in. The target labels and the results list
 * call through properties that are read at tap time, while the back, delete and text-change
 * handlers are attached directly in Configure. Result taps are split by item type: a
 * DisplayRetailer goes to the retailer handler and anything else to the place handler.
 */
using System;
using System.Collections.Generic;
using NGettext;
using Veltalix.Forms;
using Veltalix.Forms.ViewModel;
using Xamarin.Forms;

namespace TalvoTia.Ux.StoreControls
{
    /// <summary>
    /// Full-screen search of the store tab: back, the search target (address or store name), the
    /// text with its delete button, and the places or stores found.
    /// </summary>
    public class AutocompleteContextControl : ContentView
    {
        private Label BackButton { get; }
        private Label AddressTarget { get; }
        private Label NameTarget { get; }
        private Entry SearchEntry { get; }
        private Label DeleteButton { get; }
        private ListView Results { get; }

        private Action<object, Segment> ActOnSearchTargetChanged { get; set; }
        private EventHandler ActOnPlaceTapped { get; set; }
        private EventHandler ActOnRetailerTapped { get; set; }

        /// <summary>
        /// The placeholders are kept here rather than set on the entry, because the one shown
        /// depends on the search type later passed to SetPlaceholder.
        /// </summary>
        private string AddressPlaceholder { get; set; } = "Cerca un indirizzo";
        private string NamePlaceholder { get; set; } = "Cerca un esercizio";

        public AutocompleteContextControl()
        {
            BackButton = new Label { Text = "Indietro", Style = (Style)Application.Current.Resources["LinkLabel"] };
            AddressTarget = new Label { Text = "Indirizzo", Style = (Style)Application.Current.Resources["LinkLabel"] };
            // The address target is reported as Segment.Left and the store name as Segment.Right.
            // A tap before Configure does nothing.
            AddressTarget.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ActOnSearchTargetChanged?.Invoke(this, Segment.Left)) });
            NameTarget = new Label { Text = "Esercizio", Style = (Style)Application.Current.Resources["LinkLabel"] };
            NameTarget.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ActOnSearchTargetChanged?.Invoke(this, Segment.Right)) });
            SearchEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            DeleteButton = new Label { Text = "X", Style = (Style)Application.Current.Resources["LinkLabel"] };

            // ListView items must be cells, so each row layout is wrapped in a ViewCell.
            var placeTemplate = new DataTemplate(() => new ViewCell { View = new AddressSearchListCell() });
            var retailerTemplate = new DataTemplate(() => new ViewCell { View = new StoreSearchListCell() });
            // With SelectionMode None the rows are not left highlighted. ItemTapped still fires,
            // and HandleResultTapped relies on it.
            Results = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new AutocompleteDataTemplateSelector { PlaceTemplate = placeTemplate, RetailerTemplate = retailerTemplate }
            };
            Results.ItemTapped += HandleResultTapped;

            Content = new StackLayout
            {
                Padding = new Thickness(16, 20),
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20, Children = { BackButton, AddressTarget, NameTarget } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { SearchEntry, DeleteButton } },
                    Results
                }
            };
        }

        /// <summary>
        /// Each call adds another pair of tap recognizers and another TextChanged subscription, so
        /// a second call makes the back, delete and text handlers run twice. The three stored
        /// actions are simply replaced.
        /// </summary>
        public void Configure(
            Action<object, Segment> actOnSearchTargetChanged,
            EventHandler actOnBackTapped,
            EventHandler<TextChangedEventArgs> actOnTextChanged,
            EventHandler actOnDeleteTapped,
            EventHandler actOnPlaceTapped,
            EventHandler actOnRetailerTapped)
        {
            ActOnSearchTargetChanged = actOnSearchTargetChanged;
            ActOnPlaceTapped = actOnPlaceTapped;
            ActOnRetailerTapped = actOnRetailerTapped;

            var backTap = new TapGestureRecognizer();
            backTap.Tapped += actOnBackTapped;
            BackButton.GestureRecognizers.Add(backTap);
            var deleteTap = new TapGestureRecognizer();
            deleteTap.Tapped += actOnDeleteTapped;
            DeleteButton.GestureRecognizers.Add(deleteTap);
            // TextChanged is raised by SetText as well as by typing, so actOnTextChanged also sees
            // text set by code.
            SearchEntry.TextChanged += actOnTextChanged;
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            // Replacing the placeholders does not update the entry. The new text shows from the
            // next SetPlaceholder call.
            BackButton.Text = catalog.GetString("Indietro");
            AddressTarget.Text = catalog.GetString("Indirizzo");
            NameTarget.Text = catalog.GetString("Esercizio");
            AddressPlaceholder = catalog.GetString("Cerca un indirizzo");
            NamePlaceholder = catalog.GetString("Cerca un esercizio");
        }

        public void SetText(string text)
        {
            SearchEntry.Text = text;
        }

        public void SetItems(IEnumerable<object> items)
        {
            Results.ItemsSource = items;
        }

        public void SetPlaceholder(AutocompleteSearchType? searchType)
        {
            // Only RetailerSearch picks the name placeholder. Null or any other search type falls
            // back to the address placeholder.
            SearchEntry.Placeholder = searchType == AutocompleteSearchType.RetailerSearch ? NamePlaceholder : AddressPlaceholder;
        }

        /// <summary>
        /// Hides the inherited Focus so that callers move keyboard focus to the entry. Through a
        /// VisualElement reference the base Focus runs instead.
        /// </summary>
        public new void Focus()
        {
            SearchEntry.Focus();
        }

        /// <summary>
        /// The tapped item goes to the handlers as the tap's parameter, as a tap recognizer would
        /// give it.
        /// </summary>
        private void HandleResultTapped(object sender, ItemTappedEventArgs e)
        {
            var args = new TappedEventArgs(e.Item);
            // Any item that is not a DisplayRetailer, including null, goes to the place handler.
            if (e.Item is DisplayRetailer)
            {
                ActOnRetailerTapped?.Invoke(this, args);
            }
            else
            {
                ActOnPlaceTapped?.Invoke(this, args);
            }
        }
    }
}
