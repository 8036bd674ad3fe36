/*
 * Drives a draggable panel whose content is a component. When the presenter is created it builds
 * the panel configuration, an optional collapsed view and a tappable backdrop, then moves the
 * panel between the configured steps. Each step has a name and a Y; a move resolves a target step,
 * records it in CurrentStep, animates through MovePanelInternal and raises OnStepChanged when the
 * step name changes. While the current step is the configured collapsed step, the compact
 * collapsed view is faded in instead of the container being moved. The container presenter arrives
 * later through PrepareContainer, which routes pan gestures to SnapPanel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model;
using Veltalix.Model.Core;
using NGettext;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class PanelContentComponent<TState, TResult> : AbstractComponent<TState, TResult>, FormsPanelContent
    {
        /// <summary>
        /// Builds the panel parts before the content presenter. The configuration comes first
        /// because step lookups, Configure and PrepareContainer read it, and the backdrop must
        /// exist before BindBackdropGesture can attach its tap recognizer.
        /// </summary>
        protected override Presenter CreatePresenter()
        {
            PanelConfiguration = CreatePanelConfiguration();
            CollapsedView = CreateCollapsedViewPresenter();
            Backdrop = CreateBackdrop();
            BindBackdropGesture();

            return CreatePanelContentPresenter();
        }

        protected override Task Configure(TState state)
        {
            // Relies on CreatePresenter having set PanelConfiguration; with no collapsed view this
            // does nothing.
            CollapsedView?.Configure(PanelConfiguration.CollapsedViewClickCommand);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Localizes the base component, then the collapsed view and the container, each only when
        /// it implements LocalizableElement; a container not yet set through PrepareContainer is
        /// skipped.
        /// </summary>
        public override void ApplyLocalization(ICatalog catalog)
        {
            base.ApplyLocalization(catalog);

            if (CollapsedView is LocalizableElement collapsedViewPresenter)
            {
                collapsedViewPresenter.ApplyLocalization(catalog);
            }

            if (PanelContainer is LocalizableElement containerPresenter)
            {
                containerPresenter.ApplyLocalization(catalog);
            }
        }

        /// <summary>
        /// Disposes the collapsed view, container and backdrop and clears each reference, so later
        /// calls that reach them through ?., such as ShowPanel, find nothing to animate.
        /// </summary>
        public override void Dispose()
        {
            (CollapsedView as IDisposable)?.Dispose();
            CollapsedView = null;

            PanelContainer?.Dispose();
            PanelContainer = null;

            (Backdrop as IDisposable)?.Dispose();
            Backdrop = null;


            base.Dispose();
        }

        /// <summary>
        /// Moves to the step nearest y. If that step has the same name as the current one, nothing
        /// happens, not even an animation. With no steps configured, CurrentStep becomes null and
        /// the panel goes to the raw y without raising OnStepChanged.
        /// </summary>
        protected async Task MovePanel(int y, uint animationDuration = 150)
        {
            PanelStep? oldStep = CurrentStep;
            PanelStep? step = FindNearestStep(y);
            if (CurrentStep is PanelStep currentStep && step is PanelStep requestedStep)
            {
                if (currentStep.Name == requestedStep.Name)
                {
                    return;
                }
            }

            // Set before animating so IsCollapsedStep inside MovePanelInternal already sees the
            // new target.
            CurrentStep = step;


            var panelHeight = step is PanelStep s ? s.Y : y;
            await MovePanelInternal(panelHeight, animationDuration);

            if (step is PanelStep newStep)
            {
                OnStepChanged(oldStep, newStep);
            }
        }

        /// <summary>
        /// Snaps to the nearest step after a drag. Unlike MovePanel(int), it animates even when the
        /// step is unchanged, so a released panel settles back on its step. OnStepChanged fires
        /// only for a new name or when there was no step before. With no steps, CurrentStep becomes
        /// null and nothing is animated.
        /// </summary>
        protected async Task SnapPanel(double y, uint animationDuration = 150)
        {
            PanelStep? oldStep = CurrentStep;
            // The cast truncates, so 412.9 becomes 412.
            PanelStep? step = FindNearestStep((int)y);
            CurrentStep = step;

            if (step is PanelStep newStep)
            {
                await MovePanelInternal(newStep.Y, animationDuration);
            }

            if (step is PanelStep reachedStep)
            {
                if ((oldStep is PanelStep previousStep && previousStep.Name != reachedStep.Name) || !(oldStep is PanelStep))
                {
                    OnStepChanged(oldStep, reachedStep);
                }
            }
        }

        /// <summary>
        /// Goes straight to the given step without a nearest-step lookup, skipping only when its
        /// name equals the current step's; OnStepChanged runs after the animation completes.
        /// </summary>
        protected async Task MovePanel(PanelStep step, uint animationDuration = 150)
        {
            PanelStep? oldStep = CurrentStep;
            if (CurrentStep is PanelStep step1 && step1.Name == step.Name)
                return;

            CurrentStep = step;

            await MovePanelInternal(step.Y, animationDuration);

            OnStepChanged(oldStep, step);
        }

        /// <summary>
        /// Re-applies a step's height without changing state: the current step if there is one,
        /// else the first configured step. The fallback does not set CurrentStep, OnStepChanged is
        /// never raised, and with no steps it returns at once.
        /// </summary>
        protected async Task ResumePanelStep(uint animationDuration = 150)
        {
            PanelStep? step = null;

            if (CurrentStep is PanelStep currStep)
            {
                step = currStep;
            }
            else if (PanelSteps is IEnumerable<PanelStep> steps && steps.Count() > 0)
            {
                step = steps.First();
            }

            if (!(step is PanelStep targetStep))
                return;

            await MovePanelInternal(targetStep.Y, animationDuration);
        }

        /// <summary>
        /// Runs on the main thread: fades in the collapsed view when the current step is the
        /// collapsed step, otherwise asks the container to show itself; with no container the task
        /// completes immediately.
        /// </summary>
        protected async Task ShowPanel(uint animationDuration = 150)
        {
            await MainThread.InvokeOnMainThreadAsync(async () => {
                if (IsCollapsedStep)
                {
                    await AnimateCollapsedViewEntrance(animationDuration);
                }
                else
                {
                    await (PanelContainer?.ShowPanel(animationDuration) ?? Task.CompletedTask);
                }
            });
        }

        protected async Task HidePanel(uint animationDuration = 150)
        {
            await MainThread.InvokeOnMainThreadAsync(async () => {
                // The backdrop fade is started but not awaited, so it runs alongside the
                // collapsed-view or container hide.
                Backdrop?.FadeTo(0, animationDuration);
                if (IsCollapsedStep)
                {
                    await AnimateCollapsedViewDismiss(animationDuration);
                }
                else
                {
                    await (PanelContainer?.HidePanel(animationDuration) ?? Task.CompletedTask);
                }
            });
        }

        /// <summary>
        /// Adopts the container, wires its pan callback and draggable hit test, then sets dragging
        /// from the configuration; it reads PanelConfiguration, so it must follow CreatePresenter.
        /// </summary>
        public void PrepareContainer(PanelContainerPresenter container)
        {
            PanelContainer = container;
            PanelContainer?.Configure(HandlePanned, IsDraggableHitRegion);
            PanelContainer?.Initialize(PanelConfiguration.Draggable);
        }

        public void Mount(AbsoluteLayout layout, TabBarPresenter tabBar, View safeAreaPatch, bool mustResumePanelStep = false)
        {
            // PanelMounting.Mount places the panel; the optional step restore is not awaited, so
            // Mount returns before that animation ends.
            PanelMounting.Mount(this, layout, tabBar, safeAreaPatch);

            if (mustResumePanelStep)
            {
                _ = ResumePanelStep();
            }
        }

        /// <summary>
        /// In the collapsed step only the collapsed view is animated and y is ignored. Otherwise
        /// the collapsed view's fade-out is started without awaiting while the container is made
        /// visible and moved to y.
        /// </summary>
        protected virtual async Task MovePanelInternal(int y, uint animationDuration)
        {
            if (IsCollapsedStep)
            {
                await AnimateCollapsedViewEntrance(animationDuration);
            }
            else
            {
                AnimateCollapsedViewDismiss(animationDuration);
                if (PanelContainer is PanelContainerPresenter container)
                {
                    container.IsVisible = true;
                    await container.MovePanel(y, animationDuration);
                }
            }
        }

        public PanelContainerPresenter PanelContainer { get; set; }

        public CollapsedPanelPresenter CollapsedView { get; set; }

        /// <summary>
        /// Null until a move resolves a step, and again after a move finds no steps;
        /// IsCollapsedStep is false while it is null.
        /// </summary>
        protected PanelStep? CurrentStep { get; set; } = null;

        public PanelConfiguration PanelConfiguration { get; private set; }

        public View Backdrop { get; private set; } = null;

        protected abstract PanelConfiguration CreatePanelConfiguration();

        protected abstract Presenter CreatePanelContentPresenter();

        protected abstract Boolean IsDraggableHitRegion(Point hitPoint);

        protected IEnumerable<PanelStep> PanelSteps => PanelConfiguration.Steps;

        /// <summary>
        /// True only when the configuration uses a collapsed view for its first step, its collapsed
        /// step has the same name as CurrentStep, and a collapsed view was created. Steps are
        /// matched by name.
        /// </summary>
        private Boolean IsCollapsedStep => PanelConfiguration.UseCollapsedViewForFirstStep && PanelConfiguration.CollapsedStep is PanelStep collapsedStep && CurrentStep is PanelStep currentStep && collapsedStep.Name == currentStep.Name && !(CollapsedView is null);

        private void BindBackdropGesture()
        {
            if (Backdrop is View)
            {
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += HandleBackdropTapped;
                Backdrop.GestureRecognizers.Add(tapGesture);
            }
        }

        /// <summary>
        /// CollapsedView must be a VisualElement; it is hidden only after the fade to 0 finishes.
        /// </summary>
        protected virtual async Task AnimateCollapsedViewDismiss(uint animationDuration)
        {
            var collapsedPanel = CollapsedView as VisualElement;
            await collapsedPanel.FadeTo(0, animationDuration);
            collapsedPanel.IsVisible = false;
        }

        /// <summary>
        /// Starts hiding the container without waiting, resets the collapsed view to offset 0 and
        /// opacity 0, waits 65 percent of the duration, then fades in. With 150: 150 * 0.65 = 97.5,
        /// truncated to a 97 ms delay, then a 150 ms fade.
        /// </summary>
        protected virtual async Task AnimateCollapsedViewEntrance(uint animationDuration = 150)
        {
            var collapsedPanel = CollapsedView as VisualElement;
            PanelContainer?.HidePanel(animationDuration);
            collapsedPanel.TranslationY = 0;
            collapsedPanel.Opacity = 0;
            collapsedPanel.IsVisible = true;

            await Task.Delay((int)(animationDuration * 0.65));
            await collapsedPanel.FadeTo(1, animationDuration);
        }

        /// <summary>
        /// Returns the step whose Y is closest to y, or null with no steps. Aggregate keeps the
        /// earlier step only when it is strictly closer, so ties go to the later one: with steps at
        /// 300 and 600, y 450 gives 600 and y 420 gives 300.
        /// </summary>
        protected virtual PanelStep? FindNearestStep(Int32 y)
        {
            if (PanelConfiguration.Steps.Count == 0)
            {
                return null;
            }

            return PanelConfiguration.Steps.Aggregate((step1, step2) => Math.Abs(step1.Y - y) < Math.Abs(step2.Y - y) ? step1 : step2);
        }

        protected virtual CollapsedPanelPresenter CreateCollapsedViewPresenter()
        {
            return new PanelCollapsedViewPresenter();
        }

        /// <summary>
        /// Default backdrop is a colored layout at opacity 0.1; an override returning null gets no
        /// tap recognizer, since BindBackdropGesture skips it.
        /// </summary>
        protected virtual View CreateBackdrop()
        {
            return new AbsoluteLayout
            {
                BackgroundColor = Color.FromHex("#323232"),
                Opacity = 0.1
            };
        }

        /// <summary>
        /// By default a backdrop tap hides the panel with the default duration.
        /// </summary>
        protected virtual async Task OnBackdropTapped()
        {
            await HidePanel();
        }

        /// <summary>
        /// Hook for subclasses; oldStep is null when no step was reached before.
        /// </summary>
        protected virtual void OnStepChanged(PanelStep? oldStep, PanelStep newStep)
        {
            return;
        }

        private async void HandlePanned(Point pannedPoint)
        {
            // The pan point is measured from the top, while step Y is a height from the bottom, so
            // it is converted as MovePanel converts back. A container 800 high with OffsetY 0
            // panned to 600 gives 200.
            await SnapPanel(PanelContainer.Height - PanelContainer.OffsetY - pannedPoint.Y);
        }

        /// <summary>
        /// Bridges the tap event to the awaitable OnBackdropTapped.
        /// </summary>
        private async void HandleBackdropTapped(object sender, EventArgs e)
        {
            await OnBackdropTapped();
        }
    }
}
