/*
 * COM interface over a short-indexed list of preloaded categories. It loads the active categories
 * or only the inactive ones, hands out a clone of an entry by index, and creates, updates or
 * deletes categories. The connection is supplied through DbProperties, which has only a setter.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("236914A3-8711-4A5A-837F-2E1BB4C899ED")]
    public interface IPreloadedCategories
    {
        PreloadedCategory this[short index] { get; }
        short Count { get; }
        DBProperties DbProperties { set; }

        bool CreatePreloadedCategory(string CategoryName, string LocationID, ref int newItemIndexInList);
        /// <summary>
        /// IssueIDFound comes back through ref as a byte, and ResolveFoundIsse defaults to false.
        /// </summary>
        bool DeletePreloadedCategory(PreloadedCategory CategoryObj, ref byte IssueIDFound, bool ResolveFoundIsse = false);
        PreloadedCategory GetObjectCloneFromList(short index);
        bool LoadPreloadedCategories(bool loadInactiveRecordsOnly = false);
        bool UpdatePreloadedCategory(PreloadedCategory CategoryObj, ref int updatedItemIndexInList);
    }
}
