/*
 * Fetches objects from one S3 bucket, building a new S3 client on each call from the key, secret
 * and config properties, so these must be set before any call. Download(objectKey) hands back the
 * raw GetObjectResponse, Download(objectKey, filePath) gunzips the body into a file, and
 * DownloadBytes copies the body into a byte array. When the file or byte download gets an
 * AmazonS3Exception while S3Config is on HTTPS, it switches that shared config to HTTP and calls
 * itself again. Every later call on the same instance then also uses HTTP. FileExist asks
 * S3FileInfo whether the object's key is present.
 */
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using GalroRia.GalvatraVm.Client.Sync.Models;
using System;
using System.IO;
using System.IO.Compression;

namespace GalroRia.GalvatraVm.Client.Sync
{
    public class AccessDbSync
    {
        #region Public Properties



        public string BucketName { get; set; }

        /// <summary>
        /// Amazon AccessKeyId
        /// </summary>
        public string AWSAccessKey { get; set; }

        /// <summary>
        /// Amazon SecretKey
        /// </summary>
        public string AWSSecretKey { get; set; }

        /// <summary>
        /// Amazon S3 Configuration
        /// </summary>
        public AmazonS3Config S3Config { get; set; }

        #endregion

        #region Constructor

        public AccessDbSync()
        {

        }

        #endregion

        #region Download Methods


        public GetObjectResponse Download(AccessDbObject accessDbs)
        {
            // A null object is rejected here, before any client is built; the key itself comes
            // from getObjectKey.
            if (accessDbs == null)
            {
                throw new ArgumentException("Access Database in invalid.", "accessDbs");
            }
            return this.Download(accessDbs.getObjectKey());
        }

        public GetObjectResponse Download(string objectKey)
        {
            using (var s3Client = Amazon.AWSClientFactory.CreateAmazonS3Client(this.AWSAccessKey, this.AWSSecretKey, this.S3Config))
            {

                // The caller reads the response and disposes it.
                var request = new GetObjectRequest().WithBucketName(this.BucketName).WithKey(objectKey);
                return s3Client.GetObject(request);

            }
        }

        public void Download(string objectKey, string filePath)
        {



            using (var s3Client = Amazon.AWSClientFactory.CreateAmazonS3Client(this.AWSAccessKey, this.AWSSecretKey, this.S3Config))
            {
                try
                {
                    var request = new GetObjectRequest().WithBucketName(this.BucketName).WithKey(objectKey);
                    using (GetObjectResponse response = s3Client.GetObject(request))
                    {
                        // The stored body is treated as gzip data, and FileMode.Create truncates
                        // any existing file at filePath before the decompressed bytes are written.
                        using (Stream responseStream = response.ResponseStream)
                        using (GZipStream responseGZipStream = new GZipStream(responseStream, CompressionMode.Decompress))
                        using (FileStream fs = new System.IO.FileStream(filePath, FileMode.Create, FileAccess.Write))
                        {
                            responseGZipStream.CopyTo(fs);
                        }
                    }
                }
                catch (Amazon.S3.AmazonS3Exception s3ex)
                {
                    // Switching the protocol changes the S3Config object shared by all calls on
                    // this instance, so it is not restored afterwards.
                    if (this.S3Config.CommunicationProtocol == Amazon.S3.Model.Protocol.HTTPS)
                    {
                        this.S3Config.CommunicationProtocol = Amazon.S3.Model.Protocol.HTTP;
                        // The repeated call runs over HTTP, so if it fails too, its own check
                        // takes the else branch and the exception is rethrown.
                        this.Download(objectKey, filePath);

                    }
                    else
                        throw s3ex;
                }
            }
        }

        /// <summary>
        /// The object's bytes; after an S3 error over HTTPS the download is tried again over HTTP,
        /// as Download(objectKey, filePath) does.
        /// </summary>
        protected byte[] DownloadBytes(string objectKey)
        {
            try
            {
                using (GetObjectResponse response = this.Download(objectKey))
                using (MemoryStream bytes = new MemoryStream())
                {
                    // Unlike the file download, the bytes are copied as stored, with no gzip
                    // decompression.
                    response.ResponseStream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
            catch (Amazon.S3.AmazonS3Exception) when (this.S3Config.CommunicationProtocol == Amazon.S3.Model.Protocol.HTTPS)
            {
                this.S3Config.CommunicationProtocol = Amazon.S3.Model.Protocol.HTTP;
                return this.DownloadBytes(objectKey);
            }
        }

        public bool FileExist(AccessDbObject accessDbs)
        {
            using (var s3Client = Amazon.AWSClientFactory.CreateAmazonS3Client(this.AWSAccessKey, this.AWSSecretKey, this.S3Config))
            {
                // Same bucket and key as Download(AccessDbObject), checked through S3FileInfo with
                // its own client.
                S3FileInfo file = new S3FileInfo(s3Client, BucketName, accessDbs.getObjectKey());
                return file.Exists;
            }
        }



        #endregion
    }
}
