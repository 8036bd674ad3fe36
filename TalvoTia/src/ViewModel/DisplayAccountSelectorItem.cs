/*
 * Extends DisplayAccount with a bindable TapCommand that takes a DisplayAccount argument; the
 * setter notifies only when a different command is assigned.
 */
using Xamarin.Forms;

namespace TalvoTia.ViewModel
{
    public class DisplayAccountSelectorItem : DisplayAccount
    {
        Command<DisplayAccount> _tapCommand;

        public Command<DisplayAccount> TapCommand {
            get { return _tapCommand; }
            set
            {
                if (Equals(TapCommand, value)) return;
                _tapCommand = value;
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        public DisplayAccountSelectorItem() { }
    }
}
