/*
 * Base class for overlays built on AbsoluteLayout. It stores the callback for taps outside the
 * overlay, set through Configure, and skips the change notification when the same delegate is
 * assigned again.
 */
using VueSharp;
using System;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class OverlayPresenter : AbsoluteLayout, Presenter
    {
        Action actOnTappedOutside;

        protected Action ActOnTappedOutside
        {
            get => actOnTappedOutside;
            set
            {
                if (Equals(actOnTappedOutside, value)) return;

                actOnTappedOutside = value;

                OnPropertyChanged();
            }
        }


        public void Configure(Action actOnTappedOutside)
        {
            ActOnTappedOutside = actOnTappedOutside;
        }
    }
}
