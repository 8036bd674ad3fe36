/*
 * Read-only struct holding a banner's text, icon, colours, image settings and action.
 */
namespace Veltalix.Forms.Model
{
    public readonly struct Banner
    {
        public string Id { get; }
        
        public string Title { get; }
        
        public string Cta { get; }
        
        public string Body { get; }
        
        public string Icon { get; }
        
        public string BackgroundColor { get; }
        
        public string TextColor { get; }
        
        /// <summary>
        /// Stored exactly as given, without range checks.
        /// </summary>
        public double ImageOpacity { get; }

        public BannerImagePosition ImagePosition { get; }

        public BannerAction Action { get; }

        /// <summary>
        /// The action argument comes between icon and the colours, which is not the order the
        /// properties are declared in, so callers must follow this parameter order.
        /// </summary>
        public Banner(string id, string title, string cta, string body, string icon, BannerAction action, string backgroundColor, string textColor, double imageOpacity, BannerImagePosition imagePosition)
        {
            Id = id;
            Title = title;
            Cta = cta;
            Body = body;
            Icon = icon;
            Action = action;
            BackgroundColor = backgroundColor;
            TextColor = textColor;
            ImageOpacity = imageOpacity;
            ImagePosition = imagePosition;
        }
    }
}
