namespace App.Synchronization
{
    /// <summary>
    /// The code's hidden string table. It is not decoded here: each id gives a placeholder built
    /// from the id, never the text.
    /// </summary>
    internal static class ResourceLookup
    {
        internal static string C(int id)
        {
            return "[" + id + "]";
        }
    }
}
