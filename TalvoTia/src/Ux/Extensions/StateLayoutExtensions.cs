using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace TalvoTia.Ux.Extensions
{
    public static class StateLayoutExtensions
    {
        /// <summary>
        /// Moves the loading view of a state layout below a header grid laid over it, by the sum
        /// of the grid's fixed row heights.
        /// </summary>
        public static void ApplyGrid(this StackLayout stateLayout, Grid grid)
        {
            var headerHeight = grid.RowDefinitions.Where(r => r.Height.IsAbsolute).Sum(r => r.Height.Value);
            foreach (var stateView in StateLayout.GetStateViews(stateLayout).Where(v => v.StateKey == State.Loading))
            {
                stateView.TranslationY = headerHeight;
            }
        }
    }
}
