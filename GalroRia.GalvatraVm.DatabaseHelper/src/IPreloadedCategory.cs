/*
 * Exposes a preloaded category to COM with a read-only ID and an editable name.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("B564B698-B984-48F6-81E7-038AFD17E4A1")]
    public interface IPreloadedCategory
    {
        short CategoryID { get; }
        string CategoryName { get; set; }
    }
}
