/*
 * Holds a settable RFID card ID and label type, plus a read-only ScopeType.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public interface IRFIDUser
    {
        byte LabelTypeID { get; set; }
        string RFCardID { get; set; }
        byte ScopeType { get; }
    }
}
