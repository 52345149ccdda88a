/*
 * Late-bound COM interface for reading imported rows one at a time as RFID users, students or
 * plain preloaded records. Each Next call takes endOfFile by ref, so the reader can report the end
 * to the caller.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("FC25086C-E197-4E26-9CBE-07970A80C56B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPreloadListImporterAgent
    {
        int AvailableColumns { get; }
        string LastError { get; }

        ComRFIDUser NextComRFIDRecord(ref bool endOfFile);

        ComPreloadedStudent NextComPreloadStudentRecord(ref bool endOfFile);

        PreloadedRecord GetNextPreloadedRecord(ref bool endOfFile);

        void Dispose();
    }
}
