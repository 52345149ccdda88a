/*
 * Carries four string settings for a database download (database name, user name, service URL and
 * bucket name) as a COM-visible object whose properties pass straight through to their fields.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.HttpManagerHelper
{
    /// <summary>
    /// The fixed Guid gives a stable class ID, and ClassInterfaceType.None exposes these members to
    /// COM only through IDBDownloadData.
    /// </summary>
    [Guid("6C328B78-F323-4172-A651-CCA97C57F442")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DBDownloadData:IDBDownloadData
    {
        //fields
        private string __labelsDBName = null;
        /// <summary>
        /// Each of these strings stays null until its setter runs.
        /// </summary>
        private string __dBUsername = null;
        private string __srvcUrl = null;
        private string __bucketName = null;

        //properties
        public string LabelsDBName
        {
            get { return __labelsDBName; }
            set { __labelsDBName = value; }
        }

        public string DBUserName
        {
            get { return __dBUsername; }
            set { __dBUsername = value; }
        }

        public string ServiceURL
        {
            get { return __srvcUrl; }
            set { __srvcUrl = value; }
        }

        public string BucketName
        {
            get { return __bucketName; }
            set { __bucketName = value; }
        }
    }

}
