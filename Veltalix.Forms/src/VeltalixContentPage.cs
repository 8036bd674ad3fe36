/*
 * Abstract page base that makes each subclass expose its content container.
 */
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class VeltalixContentPage : ContentPage
    {
        public abstract AbsoluteLayout PageContainer { get; }
    }
}
