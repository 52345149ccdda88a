using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// The pictures of one label with the keys that identify it; an image is null when its bit
    /// is not pending.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class LabelPictures : ILabelPictures
    {
        private readonly LabelPictureIdentifiers _LabelPicIdentifiers = new LabelPictureIdentifiers();

        public LabelPictureIdentifiers LabelPicIdentifiers
        {
            get { return _LabelPicIdentifiers; }
        }

        public byte[] VisitorPhoto { get; set; }
        public byte[] Signature { get; set; }
        public byte[] PhotoID { get; set; }
    }
}
