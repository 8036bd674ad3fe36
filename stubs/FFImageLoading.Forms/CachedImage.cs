// Stands in for FFImageLoading's CachedImage: a plain Xamarin.Forms Image (Source, Aspect); here nothing is cached.
namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
    }
}
