using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>The additional-info questions of one badge type, one per slot, all created up front.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class LabelsAdditionalInfos : ILabelsAdditionalInfos
    {
        private readonly LabelAdditionalInfo[] _Infos = new LabelAdditionalInfo[LabelsSettings.NUMBER_OF_ADD_INFO_PER_LABEL];

        public LabelsAdditionalInfos()
        {
            for (byte i = 0; i < _Infos.Length; i++)
                _Infos[i] = new LabelAdditionalInfo { AddInfoID = i };
        }

        public LabelAdditionalInfo this[short index]
        {
            get { return _Infos[index]; }
        }
    }
}
