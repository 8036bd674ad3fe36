// Stands in for Xamarin.Forms.GoogleMaps' Map: a view that keeps its pins, selected pin and camera position and raises the map's events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public class CameraIdledEventArgs : EventArgs
    {
    }

    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin) => Pin = pin;

        public Pin Pin { get; }

        // Set by a handler to keep the map from selecting the pin.
        public bool Handled { get; set; }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point) => Point = point;

        public Position Point { get; }
    }

    public class Map : View
    {
        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create(nameof(SelectedPin), typeof(Pin), typeof(Map));

        public static readonly BindableProperty CameraPositionProperty =
            BindableProperty.Create(nameof(CameraPosition), typeof(CameraPosition), typeof(Map), new CameraPosition(new Position(0, 0), 2));

        CameraUpdate initialCameraUpdate;

        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public CameraPosition CameraPosition
        {
            get => (CameraPosition)GetValue(CameraPositionProperty);
            private set => SetValue(CameraPositionProperty, value);
        }

        // Where the camera stands once the map has loaded.
        public CameraUpdate InitialCameraUpdate
        {
            get => initialCameraUpdate;
            set
            {
                initialCameraUpdate = value;
                if (value != null)
                {
                    MoveCamera(value);
                }
            }
        }

        // As on the device, the camera settles after the call returns and then reports that it is idle.
        public void MoveCamera(CameraUpdate cameraUpdate)
        {
            CameraPosition = cameraUpdate.Apply(CameraPosition);
            Device.BeginInvokeOnMainThread(() => CameraIdled?.Invoke(this, new CameraIdledEventArgs()));
        }

        // A user's drag: the camera moves to the target at its zoom and, as after any move, reports that it is idle.
        public void SendPanned(Position target) => MoveCamera(new CameraUpdate(current => new CameraPosition(target, current.Zoom)));

        // A touch on a pin: unless a handler takes it, the pin becomes the selected one.
        public void SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled)
            {
                SelectedPin = pin;
            }
        }

        // A touch on the map outside any pin.
        public void SendMapClicked(Position point)
        {
            SelectedPin = null;
            MapClicked?.Invoke(this, new MapClickedEventArgs(point));
        }
    }
}
