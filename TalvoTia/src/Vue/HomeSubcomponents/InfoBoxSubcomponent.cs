/*
 * Runs a closable info box on the home screen. Configure sets the parent component and tagger, and
 * Prepare binds the configuration and content view. Present marks the view loaded. A close tags
 * the event and plays a collapse animation, and its task completes once the box has shrunk away.
 */
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Controls.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using TalvoTia.Model.Core;
using VueSharp;
using Xamarin.Forms;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public class InfoBoxSubcomponent : HomeSubcomponent<InfoBoxConfiguration>
    {
        internal override SquidContentView HeadlineElement { get; set; }
        internal override MaterialLoadingError ErrorElement { get; set; }
        internal override SquidContentView ContentElement { get; set; }
        private Tagger Tagger { get; set; }

        public void Configure(Component parentComponent, Tagger tagger)
        {
            ParentComponent = parentComponent;
            Tagger = tagger;
        }

        public void Prepare(InfoBoxConfiguration state, SquidContentView contentElement)
        {
            // Runs first so that State holds the new configuration before the info box is
            // initialized from it below.
            Prepare(state);

            ContentElement = contentElement;

            // Other view types are stored but get no close handler, text or margin.
            if (ContentElement is MaterialInfoBox infoBox)
            {
                infoBox.Configure(HandleClose);
                infoBox.Initialize(State.Title, State.Text, State.IsClosable);

                infoBox.Margin = State.Margin;
            }
        }

        public override Task Present()
        {
            ContentElement?.Update(ControlState.Loaded);

            return Task.CompletedTask;
        }

        private Task HandleClose()
        {
            // The tag is sent on a thread pool task that is not awaited, so the animation starts
            // at once and no tagging failure reaches the caller; it reads Tagger, so Configure
            // must have run first.
            Task.Run(() =>
            {
                var action = new TaggingEventDefinition(new[] {"action"}, "tap", "home", "close");
                Tagger.TagEvent(action, ParentComponent, this);
            });

            var tcs = new TaskCompletionSource<bool>();

            // Infobox closure animation
            var animation = new Animation();
            var contentCollapse = new Animation(v => ContentElement.HeightRequest = v, ContentElement.Height, 0);
            var marginCollapse =
                new Animation(v => ContentElement.Margin = new Thickness(ContentElement.Margin.Left, ContentElement.Margin.Top, ContentElement.Margin.Right, v), ContentElement.Margin.Bottom, 0);
            var opacityHide = new Animation(v => ContentElement.Opacity = v, 1, 0);

            // Height and opacity fall together over the first 80% of the run, then the bottom
            // margin closes in the last 20%: with the 150 ms length that is 120 ms, then 30 ms.
            animation.Add(0, 0.8, contentCollapse);
            animation.Add(0, 0.8, opacityHide);

            animation.Add(0.8, 1, marginCollapse);

            // A frame comes every 2 ms, and the finished callback completes the returned task only
            // when the animation ends.
            ContentElement.Animate("InfoBoxCollapsing", animation, 2, 150, finished: (d, c) => tcs.TrySetResult(true));

            return tcs.Task;
        }
    }
}
