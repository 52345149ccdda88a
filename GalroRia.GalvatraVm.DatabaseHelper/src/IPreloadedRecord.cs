/*
 * Late-bound COM shape of one preloaded record: a read-only ID, editable first, middle and last
 * names, and eight generic string fields, Field1 to Field8.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("3081562F-583A-401A-BB43-25D29780AC2B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPreloadedRecord
    {
        int ID { get; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        string Field1 { get; set; }
        string Field2 { get; set; }
        string Field3 { get; set; }
        string Field4 { get; set; }
        string Field5 { get; set; }
        string Field6 { get; set; }
        string Field7 { get; set; }
        string Field8 { get; set; }
     }
}
