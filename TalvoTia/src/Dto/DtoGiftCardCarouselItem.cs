/*
 * Describes one gift card carousel entry with an id, image and action links, and a token flag,
 * each fixed by the constructor.
 */
namespace TalvoTia.Dto
{
    public class DtoGiftCardCarouselItem
    {
        public string Id { get; }
        public string ImageUri { get; }
        public string ActionUri { get; }
        public bool HasToken { get; }

        public DtoGiftCardCarouselItem(string id, string imageUri, string actionUri, bool hasToken)
        {
            Id = id;
            ImageUri = imageUri;
            ActionUri = actionUri;
            HasToken = hasToken;
        }
    }
}
