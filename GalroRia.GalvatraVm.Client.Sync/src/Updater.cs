using System.IO;
using System.Threading.Tasks;
using Amazon.S3;
using GalroRia.GalvatraVm.Client.Sync.Models;

namespace GalroRia.GalvatraVm.Client.Sync
{
    /// <summary>Downloads update patches from S3.</summary>
    public class Updater : AccessDbSync
    {
        /// <summary>Writes the patch to the file on another thread, then calls back once.</summary>
        public void Download(UpdaterObject updater, string filePath, UpdaterS3Completed callback)
        {
            Task.Run(() =>
            {
                ResponseErrorMsg error = null;
                try
                {
                    File.WriteAllBytes(filePath, DownloadBytes(updater.getObjectKey()));
                }
                catch (AmazonS3Exception ex)
                {
                    error = new ResponseErrorMsg { Code = 0, Message = ex.Message, Status = (int)ex.StatusCode };
                }
                callback(updater, error);
            });
        }
    }
}
