/*
 * Hosts a panel that follows vertical pan gestures from the MR.Gestures content view and animates
 * between shown, hidden and offset positions. Configure attaches the Panning and Panned handlers
 * and stores a drag-region predicate and a release callback. Initialize switches dragging on or
 * off, and Dispose detaches the handlers. During a drag, the translation is the starting
 * translation plus the gesture's total distance, and a drag never sets it below OffsetY. On
 * release, the final translation goes to the callback, while MovePanel, ShowPanel and HidePanel
 * animate TranslationY with TranslateTo.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Core;
using MR.Gestures;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public class PanelContainerPresenter : MR.Gestures.ContentView, LayoutPresenter, IDisposable
    {
        /// <summary>
        /// True from a pan that began inside the drag region until Panned fires, so HandlePanning
        /// tests the region only at the start of a gesture.
        /// </summary>
        private bool isPanning = false;
        /// <summary>
        /// TranslationY captured when a drag starts; each Panning update adds the total distance to
        /// this value, not to the current translation.
        /// </summary>
        private double initialTranslationY;
        private bool isDraggable;
        /// <summary>
        /// Smallest TranslationY a drag may set; MovePanel also subtracts it from the height.
        /// </summary>
        private double offsetY;
        private Func<Point, bool> isDragRegion;
        private Action<Point> actOnPanned;
        
        /// <summary>
        /// Each property below stores its field and raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        private bool IsPanning {
            get => isPanning;
            set {
                if (isPanning == value)
                {
                    return;
                }

                isPanning = value;
                OnPropertyChanged(nameof(IsPanning));
            }
        }
        
        private double InitialTranslationY {
            get => initialTranslationY;
            set {
                if (initialTranslationY == value)
                {
                    return;
                }

                initialTranslationY = value;
                OnPropertyChanged(nameof(InitialTranslationY));
            }
        }

        private bool IsDraggable {
            get => isDraggable;
            set {
                if (isDraggable == value)
                {
                    return;
                }

                isDraggable = value;
                OnPropertyChanged(nameof(IsDraggable));
            }
        }

        internal double OffsetY {
            get => offsetY;
            set {
                if (offsetY == value)
                {
                    return;
                }

                offsetY = value;
                OnPropertyChanged(nameof(OffsetY));
            }
        }

        private Func<Point, bool> IsDragRegion
        {
            get => isDragRegion;
            set {
  
                if (Equals(IsDragRegion, value))
                {
                    return;
                }

                isDragRegion = value;
                OnPropertyChanged(nameof(IsDragRegion));
            }
        }
        
        private Action<Point> ActOnPanned
        {
            get => actOnPanned;
            set {
                if (Equals(ActOnPanned, value))
                {
                    return;
                }

                actOnPanned = value;
                OnPropertyChanged(nameof(ActOnPanned));
            }
        }

        /// <summary>
        /// Drags do nothing until this runs, because it attaches the gesture handlers; a null
        /// isDragRegion makes every touch point count as a drag region.
        /// </summary>
        internal void Configure(Action<Point> actOnPanned, Func<Point, bool> isDragRegion)
        {
            ActOnPanned = actOnPanned;
            IsDragRegion = isDragRegion;
            Panning += HandlePanning;
            Panned += HandlePanned;
        }

        internal void Initialize(bool draggable)
        {
            IsDraggable = draggable;
        }

        private void HandlePanning(object sender, PanEventArgs e)
        {
            if (!IsDraggable)
            {
                return;
            }
            if (!IsPanning)
            {
                // The result decides whether this whole gesture drags; without a predicate, any
                // start point qualifies.
                var isRegion = IsDragRegion?.Invoke(e.Center) ?? true;
                IsPanning = isRegion;
                if (isRegion)
                {
                    InitialTranslationY = TranslationY;
                    // TotalDistance is added to the translation at the start of the gesture, so the
                    // panel follows the finger.
                    var newTranslationY = InitialTranslationY + e.TotalDistance.Y;
                    // Example: a start of 100 and a TotalDistance.Y of -30 give 70, and with
                    // OffsetY at 80 the panel stays put.
                    if (newTranslationY >= OffsetY)
                    {
                        TranslationY = newTranslationY;
                    }
                }
            }
            else
            {
                var newTranslationY = InitialTranslationY + e.TotalDistance.Y;
                if (newTranslationY >= OffsetY)
                {
                    TranslationY = newTranslationY;
                }
            }
        }

        private void HandlePanned(object sender, PanEventArgs e)
        {
            if (!IsDraggable)
            {
                return;
            }
            
            // Resetting here makes the next gesture re-check the drag region; the callback gets
            // the final translation, X included, although drags change only Y.
            IsPanning = false;
            ActOnPanned?.Invoke(new Point(TranslationX, TranslationY));
        }

        internal async Task MovePanel(int y, uint animationDuration)
        {
            IsVisible = true;
            // Example: Height 600, OffsetY 50 and y 200 give 350, so a larger y raises the panel
            // higher.
            var newTranslationY = Height - OffsetY - y;
            await this.TranslateTo(0, newTranslationY, animationDuration);
        }

        internal async Task ShowPanel(uint animationDuration = 150)
        {
            IsVisible = true;
            await this.TranslateTo(0, 0, animationDuration);
        }

        internal async Task HidePanel(uint animationDuration = 150)
        {
            // Moves the panel a full height down, out of view, but leaves IsVisible true.
            await this.TranslateTo(0, Height, animationDuration);
        }
        public void Dispose()
        {
            Panning -= HandlePanning;
            Panned -= HandlePanned;
        }
    }
}
