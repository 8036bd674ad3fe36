/*
 * Gives a subcomponent a draggable panel: when its presenter is created it builds the panel
 * configuration, an optional collapsed view and a tappable backdrop, then moves the panel between
 * named steps, each with a Y. Moves pick a target step, store it in CurrentStep, animate through
 * MovePanelInternal on the main thread and raise OnStepChanged when the step name changes. In the
 * configured collapsed step the compact collapsed view is faded in instead of the container being
 * moved. The container presenter is attached later by PrepareContainer, which sends pan gestures
 * to SnapPanel; EnableDragging and DisableDragging switch dragging afterwards.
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
    public abstract class PanelContentSubcomponent : AbstractSubcomponent, FormsPanelContent
    {
        /// <summary>
        /// Order matters: the configuration is read by Configure, step lookups and
        /// PrepareContainer, and the backdrop has to exist before BindBackdropGesture attaches its
        /// tap recognizer.
        /// </summary>
        protected override Presenter CreatePresenter()
        {
            PanelConfiguration = CreatePanelConfiguration();
            CollapsedView = CreateCollapsedViewPresenter();
            Backdrop = CreateBackdrop();
            BindBackdropGesture();

            return CreatePanelContentPresenter();
        }

        protected override void Configure()
        {
            // Needs PanelConfiguration from CreatePresenter; does nothing without a collapsed
            // view.
            CollapsedView?.Configure(PanelConfiguration.CollapsedViewClickCommand);
        }

        /// <summary>
        /// Localizes the base, then the collapsed view and the container when each implements
        /// LocalizableElement; a container not yet attached is skipped.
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
        /// Each part is disposed and its reference cleared, so later ?. calls on it do nothing.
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
        /// Moves to the step nearest y and returns without animating when that step's name matches
        /// the current one. Without configured steps CurrentStep becomes null, the panel moves to
        /// the raw y, and OnStepChanged is not raised.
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

            // Stored before animating so MovePanelInternal's IsCollapsedStep check uses the new
            // step.
            CurrentStep = step;


            var panelHeight = step is PanelStep s ? s.Y : y;
            await MovePanelInternal(panelHeight, animationDuration);

            if (step is PanelStep newStep)
            {
                OnStepChanged(oldStep, newStep);
            }
        }

        /// <summary>
        /// Used after a pan ends. It always animates to the nearest step, even an unchanged one, so
        /// the panel settles on a step; OnStepChanged fires only for a different name or when no
        /// step was set before. With no steps, CurrentStep becomes null and no animation runs.
        /// </summary>
        protected async Task SnapPanel(double y, uint animationDuration = 150)
        {
            PanelStep? oldStep = CurrentStep;
            // Truncation: 299.7 becomes 299.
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
        /// Targets the given step directly, no nearest-step search; returns when its name equals
        /// the current step's, otherwise animates and then raises OnStepChanged.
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
        /// Restores a position without touching state: the current step, or the first configured
        /// step when none is set. The fallback leaves CurrentStep unset, OnStepChanged is not
        /// raised, and with no steps nothing happens.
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
        /// On the main thread, fades in the collapsed view in the collapsed step, otherwise shows
        /// the container; with no container it completes immediately.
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
                // This fade is not awaited, so it overlaps the hide animation.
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
        /// Both dragging switches re-initialize the container and do nothing before
        /// PrepareContainer has attached one.
        /// </summary>
        protected void EnableDragging()
        {
            PanelContainer?.Initialize(true);
        }

        protected void DisableDragging()
        {
            PanelContainer?.Initialize(false);
        }

        /// <summary>
        /// Attaches the container with the pan callback and hit test, then applies the configured
        /// Draggable flag; requires CreatePresenter to have run.
        /// </summary>
        public void PrepareContainer(PanelContainerPresenter container)
        {
            PanelContainer = container;
            PanelContainer?.Configure(HandlePanned, IsDraggableHitRegion);
            PanelContainer?.Initialize(PanelConfiguration.Draggable);
        }

        public void Mount(AbsoluteLayout layout, TabBarPresenter tabBar, View safeAreaPatch, bool mustResumePanelStep = false)
        {
            // The optional resume is not awaited, so Mount returns while it may still be
            // animating.
            PanelMounting.Mount(this, layout, tabBar, safeAreaPatch);

            if (mustResumePanelStep)
            {
                _ = ResumePanelStep();
            }
        }

        /// <summary>
        /// The whole move is marshalled to the main thread. In the collapsed step y is ignored and
        /// only the collapsed view animates; otherwise the collapsed view's fade-out starts without
        /// awaiting while the container is shown and moved to y.
        /// </summary>
        protected virtual async Task MovePanelInternal(int y, uint animationDuration)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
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
            });
        }

        public PanelContainerPresenter PanelContainer { get; set; }

        public CollapsedPanelPresenter CollapsedView { get; set; }

        /// <summary>
        /// Null before any step is resolved and after a move finds no steps; IsCollapsedStep is
        /// then false.
        /// </summary>
        protected PanelStep? CurrentStep { get; set; } = null;

        public PanelConfiguration PanelConfiguration { get; private set; }

        public View Backdrop { get; private set; } = null;

        protected abstract PanelConfiguration CreatePanelConfiguration();

        protected abstract Presenter CreatePanelContentPresenter();

        protected abstract Boolean IsDraggableHitRegion(Point hitPoint);

        protected IEnumerable<PanelStep> PanelSteps => PanelConfiguration.Steps;

        /// <summary>
        /// Requires the collapsed-first-step option, a collapsed step whose name equals
        /// CurrentStep's, and an existing collapsed view; steps are compared by name.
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
        /// CollapsedView must be a VisualElement; it is made invisible only once the fade to 0
        /// completes.
        /// </summary>
        protected virtual async Task AnimateCollapsedViewDismiss(uint animationDuration)
        {
            var collapsedPanel = CollapsedView as VisualElement;
            await collapsedPanel.FadeTo(0, animationDuration);
            collapsedPanel.IsVisible = false;
        }

        /// <summary>
        /// On the main thread: starts the container hide without waiting, resets the collapsed view
        /// to offset 0 and opacity 0, shows it, waits 65 percent of the duration, then fades in. A
        /// 200 duration gives 130 ms of delay, then a 200 ms fade.
        /// </summary>
        protected virtual async Task AnimateCollapsedViewEntrance(uint animationDuration = 150)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var collapsedPanel = CollapsedView as VisualElement;
                PanelContainer?.HidePanel(animationDuration);
                collapsedPanel.TranslationY = 0;
                collapsedPanel.Opacity = 0;
                collapsedPanel.IsVisible = true;

                await Task.Delay((int)(animationDuration * 0.65));
                await collapsedPanel.FadeTo(1, animationDuration);
            });
        }

        /// <summary>
        /// Nearest step by distance of Y from y, or null with none. The earlier step wins only when
        /// strictly closer, so a tie picks the later step: steps at 100 and 300 with y 200 give
        /// 300.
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
        /// Default backdrop is a colored layout at opacity 0.1; returning null from an override
        /// leaves no backdrop, and BindBackdropGesture then adds nothing.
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
        /// Default backdrop-tap reaction: hide the panel.
        /// </summary>
        protected virtual async Task OnBackdropTapped()
        {
            await HidePanel();
        }

        /// <summary>
        /// Subclass hook; oldStep is null when there was no step before.
        /// </summary>
        protected virtual void OnStepChanged(PanelStep? oldStep, PanelStep newStep)
        {
            return;
        }

        private async void HandlePanned(Point pannedPoint)
        {
            // Converts the pan point's Y, measured from the container top, into a height by
            // subtracting it from the container height: a 700 high container panned to 250 gives
            // 450, which SnapPanel rounds to the nearest step.
            await SnapPanel(PanelContainer.Height - pannedPoint.Y);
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
