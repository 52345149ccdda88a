/*
 * Same shapes as the client sync delegates, except the error argument defaults to null.
 */
namespace GalroRia.GalvatraVm.Client.Sync
{
    using GalroRia.GalvatraVm.Client.Sync.Models;


    public delegate void EventManagerSyncData(ResponseErrorMsg error = null, params object[] paramsObj);


    public delegate object EventReturnManagerSyncData(params object[] paramsObj);



}
