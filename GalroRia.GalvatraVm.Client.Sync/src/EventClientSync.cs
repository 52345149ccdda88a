/*
 * Client sync callback delegates: one reports an error with arguments, one returns a value.
 */
namespace GalroRia.GalvatraVm.Client.Sync
{
    using GalroRia.GalvatraVm.Client.Sync.Models;


    public delegate void EventClientSyncData(ResponseErrorMsg error, params object[] paramsObj);


    public delegate object EventReturnClientSyncData(params object[] paramsObj);



}
