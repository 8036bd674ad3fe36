using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using System.Linq;

using Veltalix.Forms.Model;

namespace Veltalix.Forms.Controls.Core
{
    /// <summary>
    /// Una subclasse di SquidContentView può essere usata per inserire all'interno di una squidLayout gli shimmer
    /// Sopratutto di componenti che verranno messe all'interno dello StateLayout, con SquidContentView si gestisce in automatico
    /// il problema che all'interno dello StateLayout non si conoscon le dimensioni, quindi con un override di OnSizeAllocated si possono
    /// aggiungere temporanemente gli shimmer dentro per calcolare le dimensioni e una volta calcolate bonificare e passare alla modalità
    /// carica. Il problema che con questo approccio, si deve poi far si che il layout interno che contiene lo stato
    /// resti aperto dopo il caricamento quindi si deve o evitare di chiudere il SquidLayout o usare le altre API
    /// del layout per fissare la dimensione
    /// </summary>
    public abstract class SquidContentView : ContentView
    {
        internal abstract Layout<View> SquidLayout { get; }
        internal abstract ShimmerLayout ShimmerArea { get; }
        internal abstract Dictionary<VisualElement, BoxView> ShimmerMatches { get; }

        public abstract void Update(ControlState state);

        public abstract void StopLoading();

        public abstract void ResumeLoading();
        
        public abstract void DestroyLoading();
        
        private bool _allocated;
        
        private bool Allocated
        {
            get => _allocated;
            set
            {
               if (_allocated == value)
               {
                   return; 
               }

               _allocated = value;

               OnPropertyChanged(nameof(Allocated));
            }
        }

        /// <summary>
        /// Sizes the shimmers once. The "Previsional" state view is briefly added to SquidLayout,
        /// each shimmer copies its real element's size, then the view is removed and the shimmer
        /// area reloaded. Allocated stays false until that view is found, so later size passes try
        /// again.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Allocated)
            {
                return;
            }

            // A height of -1 means no real size yet, so measuring waits for an actual allocation.
            if (height != -1 && SquidLayout != null && ShimmerArea != null)
            {
                var loadingViewSquid = SquidLayout.GetStateViews().ToList()
                    .FirstOrDefault(view => view.StateKey == State.Custom && view.CustomStateKey == "Previsional");

                if (loadingViewSquid != null)
                {
                    var loadingView = loadingViewSquid.Content;
                    SquidLayout.Children.Add(loadingView);

                    ShimmerArea.HeightRequest = loadingView.Height;

                    if (ShimmerMatches != null)
                    {
                        foreach (var(realElement, shimmer) in ShimmerMatches)
                        {
                            // Hidden elements hide their shimmer and shrink it to 0×0, so it takes
                            // no space.
                            if (realElement.IsVisible)
                            {
                                shimmer.WidthRequest = realElement.Width;
                                shimmer.HeightRequest = realElement.Height;
                            }
                            else
                            {
                                shimmer.IsVisible = false;
                                shimmer.WidthRequest = shimmer.HeightRequest = 0;
                            }
                        }
                    }
                    
                    // The loading view was added only for measuring. Removing it puts the layout
                    // back before the shimmers reload.
                    SquidLayout.Children.Remove(loadingView);
                    ShimmerArea.Reload(this);

                    // Set only after a successful measurement. Nothing here resets it, so later
                    // allocations are ignored.
                    Allocated = true;
                }
            }
        }
    }
}
