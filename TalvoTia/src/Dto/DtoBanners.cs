/*
 * Declares banner home content as a DtoHomeContent subtype that adds no members.
 */
namespace TalvoTia.Dto
{
    public class DtoBanners : DtoHomeContent
    {
    }
}
