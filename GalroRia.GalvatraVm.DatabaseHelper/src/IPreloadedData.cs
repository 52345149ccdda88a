/*
 * Late-bound COM view of one entry of a loaded preload list, with a read-only ID, full name and
 * filter value.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("E9FBA991-7496-4E54-B5F0-8F2525882039")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPreloadedData
    {
        int ID { get; }
        string FullName { get; }
        string Filter { get; }
    }
}
