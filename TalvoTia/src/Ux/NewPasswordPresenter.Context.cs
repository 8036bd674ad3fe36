/*
 * Declares, nested in the presenter, a bindable context that holds a customer, texts and
 * visibility flags for the pin, entry, forgotten-pin and error sections, plus an enum naming the
 * two password-change steps.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using Veltalix.Forms;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model;
using Veltalix.Model.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    public partial class NewPasswordPresenter : PushablePresenter, LocalizableElement, OverlayHost
    {
        public class Context : INotifyPropertyChanged
        {
            public DisplayCustomer User { get; set; }
            public string Description { get; set; }
            public string Subtitle { get; set; }
            public bool IsPinSectionVisible { get; set; }
            public bool IsEntrySectionVisible { get; set; }
            public bool IsPinForgottenVisible { get; set; }
            public string ErrorText { get; set; }
            public bool IsErrorLabelVisible { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Pin is 0, so an unset step defaults to the pin step, before Password.
        /// </summary>
        enum ChangePasswordStep
        {
            Pin = 0,
            Password = 1
        }
    }
}
