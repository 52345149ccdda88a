using System.Net;

namespace CloudStandIn
{
    public partial class CloudServer
    {
        /// <summary>The registration and licence web API.</summary>
        void Api(HttpListenerContext context, string route)
        {
            Reply(context.Response, 404, "Not found");
        }
    }
}
