/*
 * Exposes a no-go list of person names to COM callers. It offers indexed read access, a count and
 * a pending-changes flag, adding and searching single names, and saving. The whole list can also
 * be exchanged or compared as one string with a name on each line.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("DB79154B-74DE-424C-95C8-83976F99145A")]
    public interface INoGoListNames
    {
        NoGoName this[short index] { get; }
        bool ChangesPendingForSaving { get; }
        short Count { get; }

        void AddNoGoName(string PersonName);
        string GetNogoListSeparatedByNewLineChar();
        bool SaveNoGoList();
        bool SearchNoGoName(string FullName);
        void SetFromLocalApp(string NamesSeparatedByNewLineChar);
        string[] CompareWithList(string NamesSeparatedByNewLineChar);
    }
}
