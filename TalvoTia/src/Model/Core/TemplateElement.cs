/*
 * Requires an element to expose a read-only string identifier.
 */
namespace TalvoTia.Model.Core
{
    public interface TemplateElement
    {
        string ElementId { get; }
    }
}
