using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Veltalix.Forms.Model
{
    /// <summary>
    /// A height a bottom panel snaps to, measured from the bottom.
    /// </summary>
    public readonly struct PanelStep
    {
        public string Name { get; }

        public int Y { get; }

        public PanelStep(string name, int y)
        {
            Name = name;
            Y = y;
        }
    }

    /// <summary>
    /// How a bottom panel moves: the steps it snaps to and the step shown as a collapsed view. A
    /// panel with steps can be dragged between them; the other arguments do not change how the
    /// panels here behave and are not kept.
    /// </summary>
    public class PanelConfiguration
    {
        public IList<PanelStep> Steps { get; }

        public PanelStep? CollapsedStep { get; }

        public Command CollapsedViewClickCommand { get; }

        public bool UseCollapsedViewForFirstStep { get; }

        public bool Draggable => Steps.Any();

        public PanelConfiguration(
            IList<PanelStep> panStepConfigurations,
            PanelStep? terminationStep,
            bool shouldCompleteTaskWhenGoingBelowLastPanStep,
            bool shouldCompleteTaskWhenGoingUpPastFirstPanStep,
            double? minimalAllowedPanelHeight = null,
            Command panelCompletionCommand = null,
            double? maximalAllowedPanelHeight = null,
            bool shouldStopAtNextPanStep = false,
            bool shouldUseDifferentSpeedAccordingToScrollContentPosition = false,
            bool lockHorizontalPan = false,
            double panListenThreshold = 0,
            uint animationDuration = 150)
        {
            Steps = panStepConfigurations ?? new List<PanelStep>();
            CollapsedStep = terminationStep;
            CollapsedViewClickCommand = panelCompletionCommand;
            UseCollapsedViewForFirstStep = shouldStopAtNextPanStep;
        }
    }
}
