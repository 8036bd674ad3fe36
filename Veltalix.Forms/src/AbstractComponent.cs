using System.Collections.Generic;
using System.Threading.Tasks;
using NGettext;
using Veltalix.Model.Core;
using VueSharp;

using IDisposable = System.IDisposable;

namespace Veltalix.Forms
{
    /// <summary>
    /// Base of the components the router presents. Prepare creates the presenter when there is
    /// none, then runs Initialize and Configure with the state; Present shows it and completes
    /// with the result set through CompletionSource.
    /// </summary>
    public abstract class AbstractComponent<TState, TResult> : RoutableComponent<TState, TResult>, LocalizableElement
    {
        protected abstract Presenter CreatePresenter();

        protected abstract Task Initialize(TState state);

        protected abstract Task Configure(TState state);

        protected abstract Task PresentInternal();

        public Presenter Presenter { get; private set; }

        public virtual IList<Subcomponent> Subcomponents { get; } = new List<Subcomponent>();

        /// <summary>
        /// Made new by Prepare once the previous one has completed, so a component prepared again
        /// while shown ends both presentations with one result.
        /// </summary>
        protected TaskCompletionSource<TResult> CompletionSource { get; private set; }

        public virtual async Task<Presenter> Prepare(TState state = default)
        {
            if (CompletionSource == null || CompletionSource.Task.IsCompleted)
            {
                CompletionSource = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            EnsurePresenter();
            await Initialize(state);
            await Configure(state);

            return Presenter;
        }

        public virtual async Task<TResult> Present()
        {
            var completion = CompletionSource;
            await PresentInternal();

            return await completion.Task;
        }

        public virtual Task Resume() => Task.CompletedTask;

        /// <summary>
        /// Ends the presentation with the default result.
        /// </summary>
        public virtual void Unpresent() => CompletionSource?.TrySetResult(default);

        public virtual void Unpresented()
        {
        }

        /// <summary>
        /// The next Prepare creates a new presenter.
        /// </summary>
        public virtual void Dispose()
        {
            if (Presenter is IDisposable disposable)
            {
                disposable.Dispose();
            }

            Presenter = null;
        }

        /// <summary>
        /// Localization can come before Prepare, so this creates the presenter when it is missing.
        /// </summary>
        public virtual void ApplyLocalization(ICatalog catalog)
        {
            EnsurePresenter();

            if (Presenter is LocalizableElement localizableElement)
            {
                localizableElement.ApplyLocalization(catalog);
            }
        }

        private void EnsurePresenter()
        {
            if (Presenter == null)
            {
                Presenter = CreatePresenter();
            }
        }
    }
}
