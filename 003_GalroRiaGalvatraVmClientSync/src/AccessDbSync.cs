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
            if (accessDbs == null)
            {
                throw new ArgumentException("Access Database in invalid.", "accessDbs");
            }
            using (var s3Client = Amazon.AWSClientFactory.CreateAmazonS3Client(this.AWSAccessKey, this.AWSSecretKey, this.S3Config))
            {
                var request = new GetObjectRequest().WithBucketName(this.BucketName).WithKey(accessDbs.getObjectKey());

                using (GetObjectResponse response = s3Client.GetObject(request))
                {
                    return response;
                }
            }
        }

        public GetObjectResponse Download(string objectKey)
        {
            using (var s3Client = Amazon.AWSClientFactory.CreateAmazonS3Client(this.AWSAccessKey, this.AWSSecretKey, this.S3Config))
            {

                var request = new GetObjectRequest().WithBucketName(this.BucketName).WithKey(objectKey);
                using (GetObjectResponse response = s3Client.GetObject(request))
                {
                    return response;
                }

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
                    if (this.S3Config.CommunicationProtocol == Amazon.S3.Model.Protocol.HTTPS)
                    {
                        this.S3Config.CommunicationProtocol = Amazon.S3.Model.Protocol.HTTP;
                        this.Download(objectKey, filePath);

                    }
                    else
                        throw s3ex;
                }
            }
        }

        public bool FileExist(AccessDbObject accessDbs)
        {
            using (var s3Client = Amazon.AWSClientFactory.CreateAmazonS3Client(this.AWSAccessKey, this.AWSSecretKey, this.S3Config))
            {
                S3FileInfo file = new S3FileInfo(s3Client, BucketName, accessDbs.getObjectKey());
                return file.Exists ? true : false;
            }
        }



        #endregion
    }
}
