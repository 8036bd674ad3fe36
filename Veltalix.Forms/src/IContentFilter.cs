/*
 * Contract for a content filter identified by a settable name.
 */
namespace Veltalix.Forms
{
    public interface IContentFilter
    {
        string Name { get; set; }
    }
}
