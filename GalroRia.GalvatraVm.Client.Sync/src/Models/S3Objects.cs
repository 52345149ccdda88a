using System;
using System.Collections.Generic;
using System.IO;

namespace GalroRia.GalvatraVm.Client.Sync.Models
{
    /// <summary>A label picture in S3: "{InstallationId}/{LabelId}-{MilleniumDay}-{ImageType}{FileExtension}".</summary>
    public class ImageObject
    {
        public string FileExtension { get; set; }
        public EImageType ImageType { get; set; }
        public int InstallationId { get; set; }
        public int LabelId { get; set; }
        public int MilleniumDay { get; set; }
        public DateTime LoginTime { get; set; }
        public string PrefixKey { get; set; }
        public byte[] ImageByte { get; set; }

        /// <summary>The picture types whose bits the label's OleObjSyncState holds.</summary>
        public static List<EImageType> getImageTypes(byte oleObjSyncState)
        {
            List<EImageType> types = new List<EImageType>();
            foreach (EImageType type in Enum.GetValues(typeof(EImageType)))
                if ((oleObjSyncState & (byte)type) != 0)
                    types.Add(type);
            return types;
        }

        public string getObjectKey()
        {
            return (PrefixKey == null ? "" : PrefixKey + "/") + InstallationId + "/" + LabelId + "-" + MilleniumDay + "-" + ImageType + FileExtension;
        }
    }

    /// <summary>An update patch: "updates/{AppId}_{Type}_{Version}.patch" in S3 and in the temp folder.</summary>
    public class UpdaterObject
    {
        public int AppId { get; set; }
        public string PrefixKey { get; set; }
        public EUpdaterObjectType Type { get; set; }
        public string Version { get; set; }
        public DateTime ScheduleDateTime { get; set; }
        public int NotificationType { get; set; }

        public string getFileName()
        {
            return AppId + "_" + Type + "_" + Version + ".patch";
        }

        public string getObjectKey()
        {
            return (PrefixKey ?? "updates") + "/" + getFileName();
        }

        /// <summary>The newest patch of the application already in the folder that is newer than the current version, or null.</summary>
        public static UpdaterObject GetNewerFromFolder(string folder, int appId, string currentVersion)
        {
            UpdaterObject newest = null;
            Version current = new Version(currentVersion), found;
            if (!Directory.Exists(folder))
                return null;
            foreach (string file in Directory.GetFiles(folder, appId + "_*.patch"))
            {
                string[] parts = Path.GetFileNameWithoutExtension(file).Split('_');
                EUpdaterObjectType type;
                if (parts.Length == 3 && Enum.TryParse(parts[1], out type) && System.Version.TryParse(parts[2], out found) && found > current)
                {
                    current = found;
                    newest = new UpdaterObject { AppId = appId, Type = type, Version = parts[2], ScheduleDateTime = DateTime.UtcNow };
                }
            }
            return newest;
        }
    }

    /// <summary>An Access database in S3, by its object key.</summary>
    public class AccessDbObject
    {
        public string ObjectKey { get; set; }

        public string getObjectKey()
        {
            return ObjectKey;
        }
    }
}
