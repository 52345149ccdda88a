/*
 * Declares a single settable student ID string for preloaded student records.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public interface IPreloadedStudent
    {
        string StudentID { get; set; }
    }
}
