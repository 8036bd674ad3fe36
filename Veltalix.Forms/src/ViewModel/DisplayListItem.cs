namespace Veltalix.Forms.ViewModel
{
    /// <summary>
    /// A row of a list; the lists' template selectors pick the row's look by its type.
    /// </summary>
    public interface DisplayListItem
    {
    }
}
