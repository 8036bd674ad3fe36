/*
 * Defines a disposable home subcomponent that can present itself asynchronously.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using VueSharp;
using Xamarin.Forms;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public interface HomeSubcomponent : Subcomponent, IDisposable
    {
        Task Present();
    }
}
