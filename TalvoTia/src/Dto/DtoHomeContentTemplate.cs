/*
 * Holds the ordered array of home content entries passed to the constructor.
 */
namespace TalvoTia.Dto
{
    public class DtoHomeContentTemplate
    {
        public DtoHomeContent[] Contents { get; }

        public DtoHomeContentTemplate(DtoHomeContent[] contents)
        {
            Contents = contents;
        }
    }
}
