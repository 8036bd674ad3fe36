/*
 * Base for pushable components: Configure routes the presenter's back action to OnBackTapped when
 * the presenter supports it, and Dispose completes any pending result with the default TResult on
 * the main thread before base disposal.
 */
using System;
using System.Threading.Tasks;
using VueSharp;
using Xamarin.Essentials;

namespace Veltalix.Forms
{
    public abstract class PushableComponent<TState, TResult> : AbstractComponent<TState, TResult>, VueSharp.PushableComponent
    {
        public PushMode PushMode { get; set; }
        public abstract void OnBackTapped();
        public abstract void PushedAgain();

        protected override Task Configure(TState state)
        {
            if (Presenter is PushablePresenter pushablePresenter)
            {
                pushablePresenter.SetBackHandler(OnBackTapped);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// async void, so Dispose returns to its caller before completion and base disposal run; an
        /// already set result stays unchanged.
        /// </summary>
        public override async void Dispose()
        {
            await MainThread.InvokeOnMainThreadAsync(() => CompletionSource?.TrySetResult(default(TResult)));
            base.Dispose();
        }
    }
}
