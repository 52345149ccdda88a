/*
 * Describes the database properties handed to IGalvatraVMSettings.DbProperties.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("E3644F53-010B-4E34-8C2B-43593BE7AA57")]
    public interface IDBProperties
    {
        /// <summary>
        /// Write-only, like DBName, DBUser and InstallationIDString: callers can set these values
        /// but never read them back through this interface.
        /// </summary>
        string DBAccessKey
        {
            set;
        }

        string DBName
        {
            set;
        }

        string DBFileName
        {
            get;
        }

        string LogFileName
        {
            get;
            set;
        }

        string DBUser
        {
            set;
        }

        string InstallationIDString
        {
            set;
        }

        double FileSize
        {
            get;
        }
    }
}
