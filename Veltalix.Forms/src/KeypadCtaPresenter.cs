/*
 * Abstract keypad action button; Initialize only forwards to Update, so the first render and later
 * refreshes share one path.
 */
using Veltalix.Model.Core;
using NGettext;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class KeypadCtaPresenter : MaterialButton, LocalizableElement
    {
        public void Initialize(bool isEnabled)
        {
            Update(isEnabled);
        }

        public abstract void Update(bool isEnabled);

        public abstract void ApplyLocalization(ICatalog catalog);
    }
}
