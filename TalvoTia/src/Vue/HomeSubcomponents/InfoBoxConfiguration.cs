/*
 * Holds the title, text, closability flag and margin for an info box, all fixed once the
 * constructor assigns them.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public class InfoBoxConfiguration : INotifyPropertyChanged
    {
        public string Title { get; }

        public string Text { get; }

        public bool IsClosable { get; }

        public Thickness Margin { get; }

        public InfoBoxConfiguration(string title, string text, bool isClosable, Thickness margin)
        {
            Title = title;
            Text = text;
            IsClosable = isClosable;
            Margin = margin;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given arguments, and does nothing when no handler is
        /// subscribed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
