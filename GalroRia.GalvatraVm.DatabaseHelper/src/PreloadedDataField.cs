/*
 * Numbers the preloaded record fields in order from None at 0, so FirstName is 1, Field1 is 4 and
 * RFCardID is 13.
 */
namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public enum PreloadedDataField
    {
        None = 0,
        FirstName,
        MiddleName,
        LastName,
        Field1, Field2, Field3, Field4, Field5, Field6, Field7, Field8,
        IDNumber, RFCardID
    }
}
