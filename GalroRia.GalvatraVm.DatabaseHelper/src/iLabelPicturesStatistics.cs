/*
 * Late-bound COM interface that reports picture counts for each LabelData.OleObjectTypes value and
 * a total. AddToPictureCount takes a CountToAdd for one type and returns an int.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("D9DCCD0F-AEA7-41B3-8E29-679839D1D3F1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iLabelPicturesStatistics
    {
        int TotalPicturesCount { get; }

        int AddToPictureCount(LabelData.OleObjectTypes OleObjType, int CountToAdd);

        int GetPictureCount(LabelData.OleObjectTypes OleObjType);
    }
}
