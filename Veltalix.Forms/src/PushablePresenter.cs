/*
 * Absolute-layout base for pushed presenters whose back action comes from outside. The constructor
 * binds BackCommand to BackTapped, which invokes the delegate that SetBackHandler or OnBackTapped
 * last stored, so anything bound to BackCommand reaches that handler.
 */
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class PushablePresenter : AbsoluteLayout, VueSharp.Presenter
    {
        public delegate void PushDelegate();

        public delegate void BackTappedDelegate();

        BackTappedDelegate onBackTapped;

        public BackTappedDelegate OnBackTapped
        {
            get => onBackTapped;
            set
            {
                if (Equals(onBackTapped, value))
                {
                    return;
                }

                onBackTapped = value;
                OnPropertyChanged(nameof(OnBackTapped));
            }
        }

        Command backCommand;
        public Command BackCommand
        {
            get => backCommand;
            set
            {
                if (Equals(backCommand, value))
                {
                    return;
                }

                backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public PushablePresenter()
        {
            // Created once here, so a command assigned later reaches the handler only if it calls
            // BackTapped.
            BackCommand = new Command(BackTapped);
        }

        public void SetBackHandler(BackTappedDelegate backHandler)
        {
            OnBackTapped = backHandler;
        }

        public void BackTapped()
        {
            // Does nothing when no handler has been set.
            OnBackTapped?.Invoke();
        }
    }
}
