/*
 * Base for subcomponents that create their presenter lazily and configure it once. Prepare runs
 * the one-time configuration before the subclass's asynchronous Initialize. ApplyLocalization can
 * create the presenter earlier without configuring it. Dispose releases the presenter and clears
 * the configured flag, so the next Prepare starts over.
 */
using NGettext;
using VueSharp;
using Veltalix.Model.Core;
using System.Threading.Tasks;
using System;

using IDisposable = System.IDisposable;

namespace Veltalix.Forms
{
    public abstract class AbstractSubcomponent : RoutableSubcomponent, LocalizableElement
    {
        protected abstract Presenter CreatePresenter();

        protected abstract Task Initialize();

        protected abstract void Configure();

        protected abstract Task PresentInternal();

        /// <summary>
        /// Set before Configure runs, so a Configure that throws is not run again until Dispose
        /// clears the flag.
        /// </summary>
        bool WasLayoutConfigured { get; set; }

        public Presenter Presenter { get; private set; }

        public Component ParentComponent { get; set; }

        public async Task Prepare()
        {
            EnsureConfiguredLayout();
            await Initialize();
        }

        public async Task Present() => await PresentInternal();

        public virtual void Dispose()
        {
            if (Presenter is IDisposable d)
                d.Dispose();

            Presenter = null;
            WasLayoutConfigured = false;
        }

        public virtual void ApplyLocalization(ICatalog catalog)
        {
            // Creates the presenter if needed, so localization can be applied before Prepare.
            EnsureLayout();

            if (Presenter is LocalizableElement localizableElement)
                localizableElement.ApplyLocalization(catalog);
        }

        void EnsureLayout()
        {
            if (Presenter == null)
                Presenter = CreatePresenter();
        }

        protected void EnsureConfiguredLayout()
        {
            if (!WasLayoutConfigured)
            {
                WasLayoutConfigured = true;
                EnsureLayout();
                Configure();
            }
        }
    }
}
