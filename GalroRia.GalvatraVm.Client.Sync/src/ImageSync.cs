using System.Net;
using System.Threading.Tasks;
using Amazon.S3;
using GalroRia.GalvatraVm.Client.Sync.Models;

namespace GalroRia.GalvatraVm.Client.Sync
{
    /// <summary>Downloads label pictures from S3.</summary>
    public class ImageSync : AccessDbSync
    {
        /// <summary>
        /// Fills each picture's bytes on another thread and calls back once per picture; Code 1
        /// tells that the picture is not in S3 yet.
        /// </summary>
        public void Download(ImageObject[] images, ImageSyncCompleted callback)
        {
            Task.Run(() =>
            {
                foreach (ImageObject image in images)
                {
                    ResponseErrorMsg error = null;
                    try
                    {
                        image.ImageByte = DownloadBytes(image.getObjectKey());
                    }
                    catch (AmazonS3Exception ex)
                    {
                        error = new ResponseErrorMsg { Code = ex.StatusCode == HttpStatusCode.NotFound ? 1 : 0, Message = ex.Message, Status = (int)ex.StatusCode };
                    }
                    callback(image, error);
                }
            });
        }
    }
}
