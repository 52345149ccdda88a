/*
 * Read-only byte arrays for the three picture kinds, plus identifiers tying them to their label.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("3EDB6DC6-7BE8-4DE3-9ABC-7CA805BB0BB3")]
    public interface ILabelPictures
    {
        LabelPictureIdentifiers LabelPicIdentifiers { get; }
        byte[] VisitorPhoto{ get; }
        byte[] Signature { get; }
        byte[] PhotoID{ get; }
    }
}
