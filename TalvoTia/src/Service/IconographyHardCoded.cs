/*
 * Iconography that returns fixed images whatever id it receives. The category icons use the local
 * image named "cat", converted implicitly from a string, and the carousel always uses one fixed
 * remote image.
 */
using System;
using Veltalix.Forms.Service.Core;
using Xamarin.Forms;
namespace TalvoTia.Service
{
    public class IconographyHardCoded : Iconography
    {
        public ImageSource GetCategoryIcon(string categoryId)
        {
            return "cat";
        }

        public ImageSource GetProductCategoryIcon(string categoryId)
        {
            return "cat";
        }

        public ImageSource GetCategoryCarouselImage(string CategoryId)
        {
            return ImageSource.FromUri(new Uri("https://images.example/articles/carousel.jpg"));
        }
    }
}
