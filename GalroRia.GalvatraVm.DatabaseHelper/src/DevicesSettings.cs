using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("CE20B32E-40E6-4694-A1D8-E62CA9BE2B43")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class DevicesSettings : IDevicesSettings
    {
        private DeviceSettings[] _deviceSettings = null;
        private bool[] _dsSet = null;
        private byte _supportedLabels;
        private DBProperties _dbProperties;

        public DevicesSettings()
        { }

        public DeviceSettings this[short index]
        {
            get
            {
                if (index < _supportedLabels)
                {
                    if (!_dsSet[index])
                    {
                        LoadAssignedSettings(index);
                    }
                    return _deviceSettings[index];
                }
                else
                {
                    throw new System.ArgumentException(DESC);
                }
            }
        }

        internal DBProperties DatabaseProperties
        {
            set
            {
                _dbProperties = value;
            }
        }

        public short SupportedLabels
        {
            get
            {
                return _supportedLabels;
            }
        }

        #region DBHelpers
        internal void LoadSettingsFromDevice(SqlCeTransaction Transaction, string InstallationPSC, string StationID, byte max_Labels, DeviceSettings Template = null)
        {
            if (max_Labels < 7 || max_Labels > 12)
            {
                throw new System.ArgumentException(DEC);
            }
            _supportedLabels = max_Labels;
            if (_deviceSettings == null)
            {
                _deviceSettings = new DeviceSettings[_supportedLabels];
                _dsSet = new bool[_supportedLabels];
            }
            else if (_deviceSettings.Length < _supportedLabels)
            {
                System.Array.Resize(ref _deviceSettings, _supportedLabels);
                System.Array.Resize(ref _dsSet, _supportedLabels);
            }
            string psc = GalvatraVmLibrary.RetreiveMacAddress(StationID, _dbProperties.InstallationIDString, _dbProperties.InstallationIDString + max_Labels.ToString());
            using (SqlCeCommand command = new SqlCeCommand(CHECK, Transaction.Connection, Transaction))
            using (SqlCeCommand updateCommand = new SqlCeCommand(UPDATE_SP_DEV, Transaction.Connection, Transaction))
            using (SqlCeCommand insertCommand = new SqlCeCommand(INSERT_SP_DEV, Transaction.Connection, Transaction))
            {
                command.CommandType = System.Data.CommandType.Text;
                updateCommand.CommandType = System.Data.CommandType.Text;
                insertCommand.CommandType = System.Data.CommandType.Text;

                command.Parameters.Add(ST, System.Data.SqlDbType.Int).Value = _dbProperties.LocationID;
                SqlCeParameter l1 = command.Parameters.Add(LID, System.Data.SqlDbType.TinyInt);
                command.Parameters.Add(IPSC, System.Data.SqlDbType.Int).Value = System.Convert.ToInt32(InstallationPSC, 16);

                insertCommand.Parameters.Add(IPSC, System.Data.SqlDbType.Int).Value = System.Convert.ToInt32(InstallationPSC, 16);
                insertCommand.Parameters.Add(WKP, System.Data.SqlDbType.Int).Value = System.Convert.ToInt32(psc, 16);
                insertCommand.Parameters.Add(ST, System.Data.SqlDbType.Int).Value = _dbProperties.LocationID;
                SqlCeParameter l2 = insertCommand.Parameters.Add(LID, System.Data.SqlDbType.TinyInt);

                updateCommand.Parameters.Add(ST, System.Data.SqlDbType.Int).Value = _dbProperties.LocationID;
                updateCommand.Parameters.Add(IPSC, System.Data.SqlDbType.Int).Value = System.Convert.ToInt32(InstallationPSC, 16);
                
                for (byte i = 0; i < _supportedLabels; i++)
                {
                    command.Parameters[LID].Value = i;
                    int count = (int)command.ExecuteScalar();
                    if (count == 0)
                    {
                        insertCommand.Parameters[LID].Value = i;
                        int results = insertCommand.ExecuteNonQuery();
                    }
                    else
                    {
                        if (!_dsSet[i])
                        {
                            if (Template != null)
                            {
                                 _deviceSettings[i] = MapDeviceSettings(Template, i);
                            }
                            else
                            {
                                _deviceSettings[i] = GetDefaultDeviceSettings(i);
                            }

                            _dsSet[i] = true;
                        }

                        if (updateCommand.Parameters.Count > 2)
                        {
                            SetDeviceSettingsFromTemplateValues(updateCommand, _deviceSettings[i]);
                        }
                        else
                        {
                            SetDeviceSettingsValues(updateCommand, _deviceSettings[i]);
                        }
                        int results = updateCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        private DeviceSettings MapDeviceSettings(DeviceSettings template, byte labelType)
        {
            DeviceSettings ds = new DeviceSettings();

            ds.AutoRFIDBadgePrinting = template.AutoRFIDBadgePrinting;
            ds.BadgeQtyToPrint = template.BadgeQtyToPrint;
            ds.GraphicOption = template.GraphicOption;
            ds.LabelTypeID = labelType;
            ds.Printer = template.Printer;
            ds.PrinterPaperRoll = template.PrinterPaperRoll;
            ds.PrinterPaperSize = template.PrinterPaperSize;
            ds.PrintingOption = template.PrintingOption;
            ds.RFIDCheckInOutMode = template.RFIDCheckInOutMode;
            ds.ScannerMode = template.ScannerMode;
            ds.SignaturePadMode = template.SignaturePadMode;
            ds.ScannerType = template.ScannerType;
            ds.CheckSxOffender = template.CheckSxOffender;
            ds.AddApprovedVisitors = template.AddApprovedVisitors;
            ds.UseDefaultFrontScanSettings = template.UseDefaultFrontScanSettings;
            ds.UseDefaultBackScanSettings = template.UseDefaultBackScanSettings;
            ds.SyncState = 0;
            ds.SyncStateInBatch = 0;
            ds.WebCamMode = template.WebCamMode;
            ds.LabelEnabled = template.LabelEnabled;

            return ds;
        }

        internal bool GetNumLabels()
        {
            bool success = false;

            if (_supportedLabels == 0)
            {
                _supportedLabels = (byte)GalvatraVmLibrary.GetSupportedLabelCount(_dbProperties);
                if (_supportedLabels > 0 && _supportedLabels <= 12)
                {
                    _deviceSettings = new DeviceSettings[_supportedLabels];
                    _dsSet = new bool[_supportedLabels];
                    for (int i = 0; i < _supportedLabels; i++)
                    {
                        _dsSet[i] = false;
                    }
                    success = true;
                }
            }

            return success;
        }

        public DeviceSettings[] GetSettingsToSync()
        {
            using (SqlCeConnection connection = new SqlCeConnection(_dbProperties.GetDBConnectString()))
            using (SqlCeCommand command = new SqlCeCommand(string.Format(GET_SYNC_SQL, _dbProperties.LocationID, _dbProperties.StationID), connection))
            {
                command.CommandType = System.Data.CommandType.Text;
                try
                {
                    connection.Open();

                    var hasRows = command.ExecuteNonQuery();

                    if (hasRows > 0)
                    {
                        hasRows = 0;
                        command.CommandText = GET_ALL_DS_FOR_STATION;
                        command.Parameters.Add(ST, System.Data.SqlDbType.Int).Value = _dbProperties.LocationID;
                        List<DeviceSettings> ss = null;
                        using (SqlCeDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                ss = new List<DeviceSettings>();
                                ss.Add(MakeDeviceSettingsFromIDataReader(reader));
                                while (reader.Read())
                                {
                                    ss.Add(MakeDeviceSettingsFromIDataReader(reader));
                                }
                            }
                        }
                        if (ss != null)
                        {
                            return ss.ToArray<DeviceSettings>();
                        }
                    }
                }
                catch(SqlCeException ex)
                {
                    if (_dbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_GSTS, ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    if (_dbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_GSTS, ex.ToString());
                    }
                }
            }
            return null; 
        }

        public bool SaveDeviceSettings(short LabelTypeID)
        {
            bool result = false;
            if (!_dsSet[LabelTypeID])
            {
                throw new System.ArgumentException(DEF1+LabelTypeID.ToString()+DEF2);
            }

            using (SqlCeConnection connection = new SqlCeConnection(_dbProperties.GetDBConnectString()))
            using (SqlCeCommand command = new SqlCeCommand(SAVE_LABEL_SETTINGS_SQL, connection))
            {
                command.CommandType = System.Data.CommandType.Text;
                try
                {
                    SetDeviceSettingsValues(command, _deviceSettings[LabelTypeID]);
                    command.Parameters.Add(ST, System.Data.SqlDbType.Int).Value = _dbProperties.LocationID;
                    command.Parameters.Add(IPSC, System.Data.SqlDbType.Int).Value = _dbProperties.StationID;

                    connection.Open();
                    result = command.ExecuteNonQuery() > 0;
                }
                catch (SqlCeException ex)
                {
                    if (_dbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_SDS, ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    if (_dbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_SDS, ex.ToString());
                    }
                }

            }
            return result;
        }

        public void SetSettingsToSync(DeviceSettings[] DeviceSettingsToSync)
        {
            if ((DeviceSettingsToSync == null) || (DeviceSettingsToSync.Length == 0))
            {
                return;
            }

            byte labelToSet;
            using (SqlCeConnection conn = new SqlCeConnection(_dbProperties.GetDBConnectString()))
            {
                try
                {
                    conn.Open();
                    using (SqlCeTransaction trans = conn.BeginTransaction())
                    {
                        using (SqlCeCommand command = new SqlCeCommand(SAVE_LABEL_SETTINGS_SQL, conn, trans))
                        {
                            SetDeviceSettingsCommandParms(command);
                            command.Parameters.Add(ST, System.Data.SqlDbType.Int).Value = _dbProperties.LocationID;
                            command.Parameters.Add(IPSC, System.Data.SqlDbType.Int).Value = _dbProperties.StationID;
                            foreach (DeviceSettings labelToSync in DeviceSettingsToSync)
                            {
                                labelToSet = labelToSync.LabelTypeID;

                                if (_deviceSettings[labelToSet] == null)
                                {
                                    _deviceSettings[labelToSet] = new DeviceSettings();
                                    _deviceSettings[labelToSet] =  labelToSync;
                                }
                                else
                                {
                                    _deviceSettings[labelToSet] =  labelToSync;
                                }
                                command.CommandType = System.Data.CommandType.Text;
                                SetDeviceSettingsFromTemplateValues(command, _deviceSettings[labelToSet]);
                                int results = command.ExecuteNonQuery();
                            }
                        }
                        trans.Commit();
                    }

                }
                catch (SqlCeException ex)
                {
                    if (_dbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_SETSTS, ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    if (_dbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_SETSTS, ex.ToString());
                    }       
                }
            }
        }

        internal void ClearSyncState()
        {
            if (_dbProperties.Station == 0)
            {
                using (SqlCeConnection connection = new SqlCeConnection(_dbProperties.GetDBConnectString()))
                using (SqlCeCommand command = new SqlCeCommand(string.Format(UPDATE_SP_LABEL_SQL, _dbProperties.LocationID, _dbProperties.StationID), connection))
                {
                    command.CommandType = System.Data.CommandType.Text;
                    try
                    {
                        connection.Open();
                        int result = command.ExecuteNonQuery();

                    }
                    catch (SqlCeException ex)
                    {
                        if (_dbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_CLR_SYNC, ex.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        if (_dbProperties.LogErrors)
                        {
                            GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_CLR_SYNC, ex.ToString());
                        }
                    }
                }
            }
        }

        private void SetDeviceSettingsCommandParms(SqlCeCommand sqlCeCommand)
        {
            SqlCeParameter graphicOptPm = sqlCeCommand.Parameters.Add(GRA_OPT, System.Data.SqlDbType.NVarChar, 50);
            SqlCeParameter printingOptPm = sqlCeCommand.Parameters.Add(PRI_OPT, System.Data.SqlDbType.NVarChar, 25);
            SqlCeParameter printerPm = sqlCeCommand.Parameters.Add(PRI, System.Data.SqlDbType.NVarChar, 60);
            SqlCeParameter prinPprRollPm = sqlCeCommand.Parameters.Add(PRI_ROL, System.Data.SqlDbType.TinyInt);
            SqlCeParameter prinPprSzPm = sqlCeCommand.Parameters.Add(PRI_SIZ, System.Data.SqlDbType.TinyInt);
            SqlCeParameter autoRFIDPm = sqlCeCommand.Parameters.Add(AUT, System.Data.SqlDbType.Bit);
            SqlCeParameter badgeQtyPm = sqlCeCommand.Parameters.Add(BAD_QTY, System.Data.SqlDbType.TinyInt);
            SqlCeParameter webCamModePM = sqlCeCommand.Parameters.Add(WEBCAM, System.Data.SqlDbType.TinyInt);
            SqlCeParameter scannerModePm = sqlCeCommand.Parameters.Add(SCAN, System.Data.SqlDbType.TinyInt);
            SqlCeParameter sigPdModePm = sqlCeCommand.Parameters.Add(SIG, System.Data.SqlDbType.TinyInt);
            SqlCeParameter scnModePm = sqlCeCommand.Parameters.Add(SNC, System.Data.SqlDbType.TinyInt);
            SqlCeParameter chkOffPm = sqlCeCommand.Parameters.Add(CHE_OFF, System.Data.SqlDbType.Bit);
            SqlCeParameter addAprVisPm = sqlCeCommand.Parameters.Add(ADD_VIS, System.Data.SqlDbType.Bit);
            SqlCeParameter useDefaultFrSetPm = sqlCeCommand.Parameters.Add(UDF, System.Data.SqlDbType.Bit);
            SqlCeParameter useBkScanPm = sqlCeCommand.Parameters.Add(UBS, System.Data.SqlDbType.Bit);
            SqlCeParameter rfidChkInOutPm = sqlCeCommand.Parameters.Add(RFI, System.Data.SqlDbType.TinyInt);
            SqlCeParameter syncStatePm = sqlCeCommand.Parameters.Add(SYNC, System.Data.SqlDbType.TinyInt);
            SqlCeParameter LabelTypePm = sqlCeCommand.Parameters.Add(LID, System.Data.SqlDbType.TinyInt);
            SqlCeParameter LabelEnabledPm = sqlCeCommand.Parameters.Add(ENA, System.Data.SqlDbType.Bit);
        }

        private void SetDeviceSettingsValues(SqlCeCommand sqlCeCommand, DeviceSettings ds)
        {
            SqlCeParameter graphicOptPm = sqlCeCommand.Parameters.Add(GRA_OPT, System.Data.SqlDbType.NVarChar, 50);
            graphicOptPm.Value = !String.IsNullOrEmpty(ds.GraphicOption) ? ds.GraphicOption : DBNull.Value;

            SqlCeParameter printingOptPm = sqlCeCommand.Parameters.Add(PRI_OPT, System.Data.SqlDbType.NVarChar, 25);
            printingOptPm.Value = !String.IsNullOrEmpty(ds.PrintingOption) ? ds.PrintingOption : DBNull.Value;

            SqlCeParameter printerPm = sqlCeCommand.Parameters.Add(PRI, System.Data.SqlDbType.NVarChar, 60);
            printerPm.Value = !String.IsNullOrEmpty(ds.Printer) ? ds.Printer : DBNull.Value;

            SqlCeParameter prinPprRollPm = sqlCeCommand.Parameters.Add(PRI_ROL, System.Data.SqlDbType.TinyInt);
            prinPprRollPm.Value = ds.PrinterPaperRoll;

            SqlCeParameter prinPprSzPm = sqlCeCommand.Parameters.Add(PRI_SIZ, System.Data.SqlDbType.TinyInt);
            prinPprSzPm.Value = ds.PrinterPaperSize;

            SqlCeParameter autoRFIDPm = sqlCeCommand.Parameters.Add(AUT, System.Data.SqlDbType.Bit);
            autoRFIDPm.Value = ds.AutoRFIDBadgePrinting;

            SqlCeParameter badgeQtyPm = sqlCeCommand.Parameters.Add(BAD_QTY, System.Data.SqlDbType.TinyInt);
            badgeQtyPm.Value = ds.BadgeQtyToPrint;

            SqlCeParameter webCamModePM = sqlCeCommand.Parameters.Add(WEBCAM, System.Data.SqlDbType.TinyInt);
            webCamModePM.Value = ds.WebCamMode;

            SqlCeParameter scannerModePm = sqlCeCommand.Parameters.Add(SCAN, System.Data.SqlDbType.TinyInt);
            scannerModePm.Value = ds.ScannerMode;

            SqlCeParameter sigPdModePm = sqlCeCommand.Parameters.Add(SIG, System.Data.SqlDbType.TinyInt);
            sigPdModePm.Value = ds.SignaturePadMode;

            SqlCeParameter scnModePm = sqlCeCommand.Parameters.Add(SNC, System.Data.SqlDbType.TinyInt);
            scnModePm.Value = ds.ScannerType;

            SqlCeParameter chkOffPm = sqlCeCommand.Parameters.Add(CHE_OFF, System.Data.SqlDbType.Bit);
            chkOffPm.Value = ds.CheckSxOffender;

            SqlCeParameter addAprVisPm = sqlCeCommand.Parameters.Add(ADD_VIS, System.Data.SqlDbType.Bit);
            addAprVisPm.Value = ds.AddApprovedVisitors;

            SqlCeParameter useDefaultFrSetPm = sqlCeCommand.Parameters.Add(UDF, System.Data.SqlDbType.Bit);
            useDefaultFrSetPm.Value = ds.UseDefaultFrontScanSettings;

            SqlCeParameter useBkScanPm = sqlCeCommand.Parameters.Add(UBS, System.Data.SqlDbType.Bit);
            useBkScanPm.Value = ds.UseDefaultBackScanSettings;

            SqlCeParameter rfidChkInOutPm = sqlCeCommand.Parameters.Add(RFI, System.Data.SqlDbType.TinyInt);
            rfidChkInOutPm.Value = ds.RFIDCheckInOutMode;

            SqlCeParameter syncStatePm = sqlCeCommand.Parameters.Add(SYNC, System.Data.SqlDbType.TinyInt);
            syncStatePm.Value = _dbProperties.Station == 0 ? (byte)2 : (byte)0;

            SqlCeParameter LabelTypePm = sqlCeCommand.Parameters.Add(LID, System.Data.SqlDbType.TinyInt);
            LabelTypePm.Value = ds.LabelTypeID;

            SqlCeParameter LabelEnabledPm = sqlCeCommand.Parameters.Add(ENA, System.Data.SqlDbType.Bit);
            LabelEnabledPm.Value = ds.LabelEnabled;
        }

        private string SAVE_LABEL_SETTINGS_SQL = @"UPDATE dbo.src_tbl_device_settings SET
[GraphicOption] = @gra_opt, 
[PrintingOption] = @pri_opt,
[Printer] = @pri,
[PrinterPaperRoll] = @pri_rol,
[PrinterPaperSize] = @pri_siz,
[AutoRFIDBadgePrinting] = @aut,
[BadgeQtyToPrint] = @bad_qty,
[WebCamMode] = @webcam, 
[ScannerMode] = @scan,
[SignaturePadMode] = @sig,
[ScannerType] = @snc,
[CheckSxOffender] = @che_off,
[AddApprovedVisitors] = @add_vis,
[UseDefaultFrontScanSettings] = @udf,
[UseDefaultBackScanSettings] = @ubs,
[RFIDCheckInOutMode] = @rfi,
[SyncState] = @sync,
[LabelEnabled]=@ena 
WHERE( [LabelTypeID] = @lid) AND [LocationID] = @st AND [InstallartionPSC] = @ipsc";

        private DeviceSettings GetDefaultDeviceSettings(byte labelID)
        {
            DeviceSettings ds = new DeviceSettings();
            ds.AutoRFIDBadgePrinting = false;
            ds.BadgeQtyToPrint = 1;
            ds.GraphicOption = DEF_SET_GO;
            ds.LabelTypeID = labelID;
            ds.Printer = String.Empty;
            ds.PrinterPaperRoll = 0;
            ds.PrinterPaperSize = 0;
            ds.PrintingOption = DEF_SET_PO;
            ds.RFIDCheckInOutMode = 0;
            ds.ScannerMode = 0;
            ds.SignaturePadMode = 0;
            ds.ScannerType = 0;
            ds.CheckSxOffender = false;
            ds.AddApprovedVisitors = false;
            ds.UseDefaultFrontScanSettings = true;
            ds.UseDefaultBackScanSettings = true;
            ds.SyncState = 0;
            ds.SyncStateInBatch = 0;
            ds.WebCamMode = 0;
            ds.LabelEnabled = true;
            return ds;
        }

        private void LoadAssignedSettings(short index)
        {
            _deviceSettings[index] = new DeviceSettings();
            _deviceSettings[index].LabelTypeID = 255;

            using (SqlCeConnection connection = new SqlCeConnection(_dbProperties.GetDBConnectString()))
            using (SqlCeCommand command = new SqlCeCommand(string.Format(GET_DS_FOR_STATION, _dbProperties.LocationID, index, _dbProperties.StationID), connection))
            {
                command.CommandType = System.Data.CommandType.Text;

                try
                {
                    connection.Open();
                    using (SqlCeDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (reader.Read())
                        {
                            _deviceSettings[index] = MakeDeviceSettingsFromIDataReader(reader);
                            _dsSet[index] = true;
                        }
                    }
                }
                catch (SqlCeException ex)
                {
                    if (_dbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_INDX, ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    if (_dbProperties.LogErrors)
                    {
                        GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_INDX, ex.ToString());
                    }
                }
            }
        }

        private string UPDATE_SP_DEV = @"UPDATE dbo.src_tbl_device_settings SET
    [GraphicOption] = @gra_opt, 
    [PrintingOption] = @pri_opt,
    [Printer] = @pri,
    [PrinterPaperRoll] = @pri_rol,
    [PrinterPaperSize] = @pri_siz,
    [AutoRFIDBadgePrinting] = @aut,
    [BadgeQtyToPrint] = @bad_qty,
    [WebCamMode] = @webcam, 
    [ScannerMode] = @scan,
    [SignaturePadMode] = @sig,
    [ScannerType] = @snc,
    [CheckSxOffender] = @che_off,
    [AddApprovedVisitors] = @add_vis,
    [UseDefaultFrontScanSettings] = @udf,
    [UseDefaultBackScanSettings] = @ubs,
    [RFIDCheckInOutMode] = @rfi,
    [LabelEnabled]=@ena
WHERE( [InstallartionPSC] = @ipsc)
    AND [LabelTypeID] = @lid";

        private string GET_SYNC_SQL = @"UPDATE dbo.src_tbl_device_settings SET
             [SyncStateInBatch] = 1, 
             [SyncState] = 1
    WHERE([LocationID] = {0}) AND [SyncState] = 2";

        private string GET_ALL_DS_FOR_STATION = @"SELECT ds.[InstallartionPSC],ds.[PrinterPaperRoll],ds.[PrinterPaperSize],ds.[AutoRFIDBadgePrinting],ds.[BadgeQtyToPrint],
           ds.[WorkStationID],ds.[GraphicOption],ds.[LabelTypeID],ds.[LocationID],ds.[Printer],ds.[PrintingOption],
           ds.[RFIDCheckInOutMode],ds.[ScannerMode],ds.[SignaturePadMode],ds.[SyncState],ds.[SyncStateInBatch],ds.[LabelEnabled],
           ds.[WebCamMode],ds.[ScannerType],ds.[CheckSxOffender],ds.[AddApprovedVisitors],ds.[UseDefaultFrontScanSettings],
           ds.[UseDefaultBackScanSettings],
           s.[Abbreviation] 
    FROM dbo.src_tbl_device_settings ds JOIN dbo.src_tbl_location_table s ON (s.LocationID = ds.LocationID) 
    WHERE ds.[SyncStateInBatch] = 1 and (ds.[LocationID] = @st) and ds.InstallartionPSC = ds.[WorkStationID]";

        private string GET_DS_FOR_STATION = @"SELECT ds.[InstallartionPSC],ds.[PrinterPaperRoll],ds.[PrinterPaperSize],ds.[AutoRFIDBadgePrinting],ds.[BadgeQtyToPrint],
           ds.[WorkStationID],ds.[GraphicOption],ds.[LabelTypeID],ds.[LocationID],ds.[Printer],ds.[PrintingOption],
           ds.[RFIDCheckInOutMode],ds.[ScannerMode],ds.[SignaturePadMode],ds.[SyncState],ds.[SyncStateInBatch],ds.[LabelEnabled],
           ds.[WebCamMode],ds.[ScannerType],ds.[CheckSxOffender],ds.[AddApprovedVisitors],ds.[UseDefaultFrontScanSettings],
           ds.[UseDefaultBackScanSettings],
           s.[Abbreviation] 
    FROM dbo.src_tbl_device_settings ds JOIN dbo.src_tbl_location_table s ON (s.LocationID = ds.LocationID) 
    WHERE (ds.[LocationID] = {0}) AND (ds.InstallartionPSC = {2}) AND (ds.[LabelTypeID] = {1})";

        private string CHECK = @"SELECT COUNT(*) FROM dbo.src_tbl_device_settings
WHERE ([InstallartionPSC] = @ipsc) AND [LabelTypeID] = @lid";

        private string INSERT_SP_DEV = @"INSERT INTO dbo.src_tbl_device_settings(
    [InstallartionPSC],[GraphicOption],[LabelTypeID],[Printer],[PrinterPaperRoll],
    [PrinterPaperSize],[PrintingOption],[RFIDCheckInOutMode],[ScannerMode],[SignaturePadMode],
    [ScannerType],[AutoRFIDBadgePrinting],[BadgeQtyToPrint],[CheckSxOffender],[AddApprovedVisitors],
    [UseDefaultFrontScanSettings],[UseDefaultBackScanSettings],[SyncState],[SyncStateInBatch],[WebCamMode],
    [LocationID],[WorkStationID],[LabelEnabled])
VALUES(@ipsc,
    (SELECT [GraphicOption] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    @lid,
    (SELECT [Printer] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [PrinterPaperRoll] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT PrinterPaperSize FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [PrintingOption] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [RFIDCheckInOutMode] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [ScannerMode] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [SignaturePadMode] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [ScannerType] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [AutoRFIDBadgePrinting] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [BadgeQtyToPrint] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [CheckSxOffender] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [AddApprovedVisitors] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [UseDefaultFrontScanSettings] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [UseDefaultBackScanSettings] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (CASE WHEN ISNULL((SELECT [SyncState] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid), -1) = -1 THEN 0 ELSE 2 END),
    (SELECT [SyncStateInBatch] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [WebCamMode] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    (SELECT [LocationID] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid),
    @wkp,
    (SELECT [LabelEnabled] FROM dbo.src_tbl_device_settings WHERE [LocationID] = @st AND [WorkStationID] = '00' AND [LabelTypeID] = @lid))
";
        private string UPDATE_SP_LABEL_SQL = @"UPDATE dbo.src_tbl_device_settings SET
             [SyncState] = 0, [SyncStateInBatch] = 0
    WHERE([LocationID] = {0}) AND [SyncState] = 1 AND [InstallartionPSC] = {1}";

        private DeviceSettings MakeDeviceSettingsFromIDataReader(SqlCeDataReader reader)
        {
            DeviceSettings DS = new DeviceSettings();
            try
            {
                DS.AutoRFIDBadgePrinting = Convert.ToBoolean(reader["AutoRFIDBadgePrinting"]);
                DS.BadgeQtyToPrint = Convert.ToByte(reader["BadgeQtyToPrint"]);
                DS.GraphicOption = reader["GraphicOption"] != DBNull.Value ? reader["GraphicOption"].ToString() : string.Empty;
                DS.LabelTypeID = Convert.ToByte(reader["LabelTypeID"]);
                DS.Printer = reader["Printer"] != DBNull.Value ? reader["Printer"].ToString() : string.Empty;
                DS.PrinterPaperRoll = Convert.ToByte(reader["PrinterPaperRoll"]);
                DS.PrinterPaperSize = Convert.ToByte(reader["PrinterPaperSize"]);
                DS.PrintingOption = reader["PrintingOption"] != DBNull.Value ? reader["PrintingOption"].ToString() : string.Empty;
                DS.RFIDCheckInOutMode = Convert.ToByte(reader["RFIDCheckInOutMode"]);
                DS.ScannerMode = Convert.ToByte(reader["ScannerMode"]);
                DS.SignaturePadMode = Convert.ToByte(reader["SignaturePadMode"]);
                DS.ScannerType = Convert.ToByte(reader["ScannerType"]);
                DS.CheckSxOffender = Convert.ToBoolean(reader["CheckSxOffender"]);
                DS.AddApprovedVisitors = Convert.ToBoolean(reader["AddApprovedVisitors"]);
                DS.UseDefaultFrontScanSettings = Convert.ToBoolean(reader["UseDefaultFrontScanSettings"]);
                DS.UseDefaultBackScanSettings = Convert.ToBoolean(reader["UseDefaultBackScanSettings"]);
                DS.SyncState = Convert.ToByte(reader["SyncState"]);
                DS.SyncStateInBatch = Convert.ToByte(reader["SyncStateInBatch"]);
                DS.WebCamMode = Convert.ToByte(reader["WebCamMode"]);
                DS.LabelEnabled = Convert.ToBoolean(reader["LabelEnabled"]);
            }
            catch (SqlCeException ex)
            {
                if (_dbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_MK8_DS, ex.ToString());
                }
            }
            catch (Exception ex)
            {
                if (_dbProperties.LogErrors)
                {
                    GalvatraVmLibrary.LogError(_dbProperties.LogFileName, EX_MK8_DS, ex.ToString());
                } 
            }
            return DS;
        }

        private void SetDeviceSettingsFromTemplateValues(SqlCeCommand sqlCeCommand, DeviceSettings ds)
        {
            sqlCeCommand.Parameters[LID].Value = ds.LabelTypeID;

            SqlCeParameter graphicOptPm = sqlCeCommand.Parameters[GRA_OPT];
            graphicOptPm.Value = !String.IsNullOrEmpty(ds.GraphicOption) ? ds.GraphicOption : DBNull.Value;

            SqlCeParameter printingOptPm = sqlCeCommand.Parameters[PRI_OPT];
            printingOptPm.Value = !String.IsNullOrEmpty(ds.PrintingOption) ? ds.PrintingOption : DBNull.Value;

            SqlCeParameter printerPm = sqlCeCommand.Parameters[PRI];
            printerPm.Value = !String.IsNullOrEmpty(ds.Printer) ? ds.Printer : DBNull.Value;

            SqlCeParameter prinPprRollPm = sqlCeCommand.Parameters[PRI_ROL];
            prinPprRollPm.Value = ds.PrinterPaperRoll;

            SqlCeParameter prinPprSzPm = sqlCeCommand.Parameters[PRI_SIZ];
            prinPprSzPm.Value = ds.PrinterPaperSize;

            SqlCeParameter autoRFIDPm = sqlCeCommand.Parameters[AUT];
            autoRFIDPm.Value = ds.AutoRFIDBadgePrinting;

            SqlCeParameter badgeQtyPm = sqlCeCommand.Parameters[BAD_QTY];
            badgeQtyPm.Value = ds.BadgeQtyToPrint;

            SqlCeParameter webCamModePm = sqlCeCommand.Parameters[WEBCAM];
            webCamModePm.Value = ds.WebCamMode;

            SqlCeParameter scannerModePm = sqlCeCommand.Parameters[SCAN];
            scannerModePm.Value = ds.ScannerMode;

            SqlCeParameter sigPdModePm = sqlCeCommand.Parameters[SIG];
            sigPdModePm.Value = ds.SignaturePadMode;

            SqlCeParameter scnModePm = sqlCeCommand.Parameters[SNC];
            scnModePm.Value = ds.ScannerType;

            SqlCeParameter chkOffPm = sqlCeCommand.Parameters[CHE_OFF];
            chkOffPm.Value = ds.CheckSxOffender;

            SqlCeParameter addAprVisPm = sqlCeCommand.Parameters[ADD_VIS];
            addAprVisPm.Value = ds.AddApprovedVisitors;

            SqlCeParameter useDefaultFrSetPm = sqlCeCommand.Parameters[UDF];
            useDefaultFrSetPm.Value = ds.UseDefaultFrontScanSettings;

            SqlCeParameter useBkScanPm = sqlCeCommand.Parameters[UBS];
            useBkScanPm.Value = ds.UseDefaultBackScanSettings;

            SqlCeParameter rfidChkInOutPm = sqlCeCommand.Parameters[RFI];
            rfidChkInOutPm.Value = ds.RFIDCheckInOutMode;

            SqlCeParameter syncStatePm = sqlCeCommand.Parameters[SYNC];
            syncStatePm.Value = ds.SyncState;

            SqlCeParameter LabelEnabledPm = sqlCeCommand.Parameters[ENA];
            LabelEnabledPm.Value = ds.LabelEnabled;
        }
        #endregion
    }
}
