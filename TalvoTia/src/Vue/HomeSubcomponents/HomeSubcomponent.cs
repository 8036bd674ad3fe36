/*
 * Base for home screen sections. It holds the configuration passed to Prepare as State, declares
 * the headline, error and content elements that subclasses store, and requires a Present method
 * that loads and shows data. Dispose only clears the three element references.
 */
using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.Controls.Core;
using Veltalix.Forms.Model.Core;
using System;
using Xamarin.Forms;
using VueSharp;
using System.Threading.Tasks;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public abstract class HomeSubcomponent<TState> : HomeSubcomponent, Subcomponent, IDisposable
    {
        #region Abstractions...

        public abstract Task Present();

        internal abstract SquidContentView HeadlineElement { get; set; }
        internal abstract MaterialLoadingError ErrorElement { get; set; }
        internal abstract SquidContentView ContentElement { get; set; }

        #endregion

        #region Protected methods

        /// <summary>
        /// Subclasses call this at the start of their own Prepare, before they read State.
        /// </summary>
        protected void Prepare(TState state)
        {
            this.State = state;
        }

        #endregion

        #region Overrides

        public void Dispose()
        {
            this.HeadlineElement = null;
            this.ErrorElement = null;
            this.ContentElement = null;
        }

        #endregion

        #region Properties

        protected TState State { get; set; }


        /// <summary>
        /// This always returns null for every subcomponent.
        /// </summary>
        public Presenter Presenter => null;
        public Component ParentComponent { get; set; }

        #endregion
    }
}
