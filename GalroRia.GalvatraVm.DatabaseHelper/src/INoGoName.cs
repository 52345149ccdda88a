/*
 * Exposes one no-go list entry's person name to COM callers as read-only.
 */
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("C187D171-5E3B-444E-9CB9-D0EABD320702")]
    public interface INoGoName
    {
        string PersonName { get; }
    }
}
