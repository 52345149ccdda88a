/*
 * Read-write COM contract naming the labels database, its user, service URL and bucket for a
 * download.
 */
using System;

using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    [Guid("85420B83-C1E1-45BD-87B8-98A2BFA059B5")]

    public interface IDBDownloadData
    {
        string LabelsDBName { get; set; }

        string DBUserName { get; set; }

        string ServiceURL { get; set; }

        string BucketName { get; set; }
    }
}
