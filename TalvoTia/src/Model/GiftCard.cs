/*
 * Holds one gift card as an immutable value whose identifier, image link, action link and token
 * flag are fixed at construction.
 */
namespace TalvoTia.Model
{
    public readonly struct GiftCard
    {
        public string Id { get; }
        public string ImageUri { get; }
        public string ActionUri { get; }
        public bool HasToken { get; }

        public GiftCard(string id, string imageUri, string actionUri, bool hasToken)
        {
            Id = id;
            ImageUri = imageUri;
            ActionUri = actionUri;
            HasToken = hasToken;
        }
    }
}
