/*
 * Gives COM callers read-only access to a label's additional info entries by a short index.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("782BE017-9E7B-40BF-9F2D-B081CE4DA085")]
    public interface ILabelsAdditionalInfos
    {
        LabelAdditionalInfo this[short index] { get; }
    }
}
