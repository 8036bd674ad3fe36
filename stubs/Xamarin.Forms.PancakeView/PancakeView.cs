// Stands in for Xamarin.Forms.PancakeView: a ContentView that keeps its corner radius, border and shadow.
namespace Xamarin.Forms.PancakeView
{
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));

        public static readonly BindableProperty BorderProperty =
            BindableProperty.Create(nameof(Border), typeof(Border), typeof(PancakeView));

        public static readonly BindableProperty ShadowProperty =
            BindableProperty.Create(nameof(Shadow), typeof(DropShadow), typeof(PancakeView));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Border Border
        {
            get => (Border)GetValue(BorderProperty);
            set => SetValue(BorderProperty, value);
        }

        public DropShadow Shadow
        {
            get => (DropShadow)GetValue(ShadowProperty);
            set => SetValue(ShadowProperty, value);
        }
    }

    public enum BorderDrawingStyle
    {
        Inside
    }

    public class Border
    {
        public Color Color { get; set; }

        public int Thickness { get; set; }

        public BorderDrawingStyle DrawingStyle { get; set; }
    }

    public class DropShadow
    {
        public Color Color { get; set; }

        public Point Offset { get; set; }

        public float BlurRadius { get; set; }
    }
}
