/*
 * Numbering starts at 1, so Last_First is 1 and CustomFormat is 5, and the default value 0 names
 * no member.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public enum PreloadedNameFormat
    {
        Last_First = 1,
        Last_First_Middle,
        First_Last,
        First_Middle_Last,
        CustomFormat
    }
}
