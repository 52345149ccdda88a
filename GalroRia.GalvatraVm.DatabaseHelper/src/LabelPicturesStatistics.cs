using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// Picture counts per picture type. The total is kept on its own, as the callers set it, and
    /// is not the sum of the per-type counts.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class LabelPicturesStatistics : iLabelPicturesStatistics
    {
        private readonly Dictionary<LabelData.OleObjectTypes, int> _Counts = new Dictionary<LabelData.OleObjectTypes, int>();

        public int TotalPicturesCount { get; set; }

        public int AddToPictureCount(LabelData.OleObjectTypes OleObjType, int CountToAdd)
        {
            return _Counts[OleObjType] = GetPictureCount(OleObjType) + CountToAdd;
        }

        public void SetPicturesCount(int Count, LabelData.OleObjectTypes OleObjType)
        {
            _Counts[OleObjType] = Count;
        }

        public int GetPictureCount(LabelData.OleObjectTypes OleObjType)
        {
            int count;
            return _Counts.TryGetValue(OleObjType, out count) ? count : 0;
        }
    }
}
