/*
 * A padded box showing a bold title, a text and an optional "X" close label. Initialize fills the
 * labels and decides whether the close label shows, and Configure supplies what a tap on that
 * label runs. Update hides the whole content while the control is loading or a placeholder. The
 * shimmer overrides are null and the loading hooks are empty, so the box has no loading animation
 * of its own.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Veltalix.Forms.Model;

namespace Veltalix.Forms
{
    /// <summary>
    /// A box with a title and a text, and a close link when it may be closed. Its content is hidden
    /// while it loads.
    /// </summary>
    public class MaterialInfoBox : Controls.Core.SquidContentView
    {
        /// <summary>
        /// No shimmer layout, area or matches exist for this box, so all three return null.
        /// </summary>
        internal override Layout<View> SquidLayout => null;

        internal override ShimmerLayout ShimmerArea => null;

        internal override System.Collections.Generic.Dictionary<VisualElement, BoxView> ShimmerMatches => null;

        private Label TitleLabel { get; } = new Label { FontAttributes = FontAttributes.Bold };

        private Label TextLabel { get; } = new Label();

        private Label CloseLabel { get; } = new Label { Text = "X", HorizontalOptions = LayoutOptions.EndAndExpand, IsVisible = false };

        private Func<Task> ActOnClose { get; set; }

        public MaterialInfoBox()
        {
            // A tap awaits ActOnClose when one is set; before Configure is called, a tap does
            // nothing.
            CloseLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => { if (ActOnClose != null) await ActOnClose(); }) });
            Content = new StackLayout
            {
                Padding = new Thickness(16),
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { TitleLabel, CloseLabel } },
                    TextLabel
                }
            };
        }

        public void Configure(Func<Task> actOnClose)
        {
            ActOnClose = actOnClose;
        }

        public void Initialize(string title, string text, bool isClosable)
        {
            TitleLabel.Text = title;
            TextLabel.Text = text;
            // The close label starts hidden and is shown only when isClosable is true.
            CloseLabel.IsVisible = isClosable;
        }

        public override void Update(ControlState state)
        {
            // Loading and Placeholder hide the content; every other state shows it, including
            // Success and its aliases such as Loaded, Empty and Error.
            Content.IsVisible = state != ControlState.Loading && state != ControlState.Placeholder;
        }

        /// <summary>
        /// An info box has no placeholder of its own to animate.
        /// </summary>
        public override void StopLoading()
        {
        }

        public override void ResumeLoading()
        {
        }

        public override void DestroyLoading()
        {
        }
    }
}
