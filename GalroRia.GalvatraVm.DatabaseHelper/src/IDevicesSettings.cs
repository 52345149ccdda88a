/*
 * Indexes device settings by a short and saves one label type's settings, returning a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("3F64EB78-BA79-49B1-82BF-353EB1A7210A")]
    public interface IDevicesSettings
    {
        DeviceSettings this[short index]
        {
            get;
        }

        bool SaveDeviceSettings(short LabelTypeID);
    }
}
