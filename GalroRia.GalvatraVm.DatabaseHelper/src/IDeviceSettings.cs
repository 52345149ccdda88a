/*
 * Describes one device's settings for one label type, implemented by DeviceSettings and reached by
 * a short index through IDevicesSettings, whose SaveDeviceSettings takes a label type ID. Every
 * property can be read and written except SyncState.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("4257C5A1-7849-4A11-86C0-6CB5FD0F2143")]
    public interface IDeviceSettings
    {
        byte LabelTypeID
        {
            get;
            set;
        }

        bool LabelEnabled
        {
            get;
            set;
        }

        string GraphicOption
        {
            get;
            set;
        }

        string PrintingOption
        {
            get;
            set;
        }

        string Printer
        {
            get;
            set;
        }

        byte PrinterPaperRoll
        {
            get;
            set;
        }

        byte PrinterPaperSize
        {
            get;
            set;
        }

        bool AutoRFIDBadgePrinting
        {
            get;
            set;
        }

        /// <summary>
        /// A byte, so at most 255 copies can be requested.
        /// </summary>
        byte BadgeQtyToPrint
        {
            get;
            set;
        }

        /// <summary>
        /// WebCamMode, ScannerMode, SignaturePadMode and ScannerType are byte codes whose meanings
        /// this interface does not define.
        /// </summary>
        byte WebCamMode
        {
            get;
            set;
        }

        byte ScannerMode
        {
            get;
            set;
        }

        byte SignaturePadMode
        {
            get;
            set;
        }

        byte ScannerType
        {
            get;
            set;
        }

        bool CheckSxOffender
        {
            get;
            set;
        }

        bool AddApprovedVisitors
        {
            get;
            set;
        }

        bool UseDefaultFrontScanSettings
        {
            get;
            set;
        }

        bool UseDefaultBackScanSettings
        {
            get;
            set;
        }

        byte RFIDCheckInOutMode
        {
            get;
            set;
        }

        /// <summary>
        /// Get-only here. DeviceSettings declares ClassInterfaceType.None, so COM clients see only
        /// this interface and cannot set SyncState, although the class itself has a public setter.
        /// </summary>
        byte SyncState
        {
            get;
        }
    }
}
