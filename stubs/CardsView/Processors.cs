// Stands in for CardsView's processors: what places the selected card within its cards view.
using Xamarin.Forms;

namespace PanCardView.Processors
{
    public interface IProcessor
    {
        void Process(View card, CoverFlowView cardsView);
    }

    public class CoverFlowProcessor : IProcessor
    {
        // The scale of the cards that stand beside the selected one.
        public double ScaleFactor { get; set; } = 1;

        // The selected card is in front: full size, inset by the position shift on each side.
        public void Process(View card, CoverFlowView cardsView)
        {
            card.Scale = 1;
            card.Margin = cardsView.IsHorizontalOrientation
                ? new Thickness(cardsView.PositionShiftValue, 0)
                : new Thickness(0, cardsView.PositionShiftValue);
        }
    }
}
