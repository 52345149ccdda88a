using System.IO;

namespace GalroRia.GalvatraVm.Client.Sync
{
    /// <summary>Downloads the gzip-compressed Access databases of an installation from S3.</summary>
    public class ServerSyncData : AccessDbSync
    {
        public string AwsAccessKey
        {
            get { return AWSAccessKey; }
            set { AWSAccessKey = value; }
        }

        public string AwsSecurityKey
        {
            get { return AWSSecretKey; }
            set { AWSSecretKey = value; }
        }

        /// <summary>Writes the unpacked database to the file; a failed download leaves no file.</summary>
        public void DownloadAccessDb(string objectKey, string filePath)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                Download(objectKey, filePath);
            }
            catch
            {
                File.Delete(filePath);
                throw;
            }
        }
    }
}
