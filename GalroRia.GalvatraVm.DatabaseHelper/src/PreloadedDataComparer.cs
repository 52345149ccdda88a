using System;
using System.Collections.Generic;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// Orders names lists by FullName without case, as the SQL ORDER BY FullName does, so a
    /// binary search finds a record's place in a loaded list.
    /// </summary>
    internal class PreloadedDataComparer : IComparer<PreloadedData>
    {
        public int Compare(PreloadedData x, PreloadedData y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;
            return string.Compare(x.FullName, y.FullName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
