/*
 * Parameterless delegates: one returns nothing and the other returns a bool.
 */
namespace Veltalix.Forms
{
    public delegate void VoidDelegate();
    
    public delegate bool BoolReturnDelegate();
}
