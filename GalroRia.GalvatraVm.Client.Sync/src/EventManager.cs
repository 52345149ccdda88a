/*
 * Completion callback delegates, each taking a result object and a ResponseErrorMsg;
 * WebApiCompleted is generic over its result type.
 */
namespace GalroRia.GalvatraVm.Client.Sync
{
    using GalroRia.GalvatraVm.Client.Sync.Models;

    public delegate void ImageSyncCompleted(ImageObject imageObject, ResponseErrorMsg exception);
    public delegate void UpdaterS3Completed(UpdaterObject updaterObj, ResponseErrorMsg exception);

    public delegate void SyncCompleted(ResponseMsg responseMsg, ResponseErrorMsg error);
    public delegate void WebApiCompleted<T>(T responseMsg, ResponseErrorMsg returnError);

}
