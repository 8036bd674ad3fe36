namespace TalvoTia.Dto
{
    /// <summary>
    /// Base of the home template blocks; the JSON's "$type" names the concrete block.
    /// </summary>
    public abstract class DtoHomeContent
    {
    }
}
