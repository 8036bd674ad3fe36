/*
 * Empty class whose only member is a parameterless constructor that does nothing.
 */
namespace VueSharp
{
    public class Test
    {
        public Test()
        {
        }
    }

}
