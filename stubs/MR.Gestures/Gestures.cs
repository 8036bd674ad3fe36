// Stands in for MR.Gestures: Xamarin.Forms views that raise touch gesture events; the host's renderer raises them through the Raise* methods.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class DownUpEventArgs : EventArgs
    {
    }

    public class TapEventArgs : EventArgs
    {
        public TapEventArgs(Point center) => Center = center;

        // Where the finger touched, relative to the view.
        public Point Center { get; }
    }

    public class PanEventArgs : EventArgs
    {
        public PanEventArgs(Point center, Point totalDistance)
        {
            Center = center;
            TotalDistance = totalDistance;
        }

        public Point Center { get; }

        // How far the finger has moved since the gesture began.
        public Point TotalDistance { get; }
    }

    public class ContentView : Xamarin.Forms.ContentView
    {
        public event EventHandler<PanEventArgs> Panning;

        public event EventHandler<PanEventArgs> Panned;

        public void RaisePanning(PanEventArgs e) => Panning?.Invoke(this, e);

        public void RaisePanned(PanEventArgs e) => Panned?.Invoke(this, e);
    }

    public class AbsoluteLayout : Xamarin.Forms.AbsoluteLayout
    {
        public event EventHandler<TapEventArgs> Tapped;

        public void RaiseTapped(TapEventArgs e) => Tapped?.Invoke(this, e);
    }

    public class StackLayout : Xamarin.Forms.StackLayout
    {
        public event EventHandler<DownUpEventArgs> Down;

        public event EventHandler<DownUpEventArgs> Up;

        public void RaiseDown() => Down?.Invoke(this, new DownUpEventArgs());

        public void RaiseUp() => Up?.Invoke(this, new DownUpEventArgs());
    }

    public class ListView : Xamarin.Forms.ListView
    {
        public event EventHandler<DownUpEventArgs> Down;

        public event EventHandler<DownUpEventArgs> Up;

        public void RaiseDown() => Down?.Invoke(this, new DownUpEventArgs());

        public void RaiseUp() => Up?.Invoke(this, new DownUpEventArgs());
    }
}
