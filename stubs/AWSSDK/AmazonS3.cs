// Stand-in for the AWS SDK v1 surface the sync manager calls, which that SDK version no longer
// serves: plain path-style HTTP GET and HEAD to {protocol}://{ServiceURL}/{bucket}/{key}.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Amazon.S3;
using Amazon.S3.Model;

namespace Amazon
{
    public static class AWSClientFactory
    {
        public static AmazonS3Client CreateAmazonS3Client(string awsAccessKey, string awsSecretKey, AmazonS3Config config)
        {
            return new AmazonS3Client(config);
        }
    }
}

namespace Amazon.S3
{
    public class AmazonS3Config
    {
        public string ServiceURL { get; set; }
        public Protocol CommunicationProtocol { get; set; } = Protocol.HTTPS;
    }

    public class AmazonS3Exception : Exception
    {
        public AmazonS3Exception(string message, HttpStatusCode statusCode, Exception inner = null) : base(message, inner)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }

    public class AmazonS3Client : IDisposable
    {
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly AmazonS3Config config;

        public AmazonS3Client(AmazonS3Config config)
        {
            this.config = config;
        }

        internal HttpResponseMessage Send(HttpMethod method, string bucket, string key)
        {
            string host = config.ServiceURL.Contains("://") ? config.ServiceURL.Substring(config.ServiceURL.IndexOf("://") + 3) : config.ServiceURL;
            string url = (config.CommunicationProtocol == Protocol.HTTPS ? "https://" : "http://") + host.TrimEnd('/') + "/" + bucket + "/" + key;
            try
            {
                return Http.Send(new HttpRequestMessage(method, url));
            }
            catch (HttpRequestException e)
            {
                throw new AmazonS3Exception(e.Message, 0, e);
            }
        }

        public GetObjectResponse GetObject(GetObjectRequest request)
        {
            HttpResponseMessage response = Send(HttpMethod.Get, request.BucketName, request.Key);
            if (!response.IsSuccessStatusCode)
                throw new AmazonS3Exception("The object " + request.Key + " could not be read: " + response.StatusCode, response.StatusCode);
            return new GetObjectResponse(response);
        }

        public void Dispose() { }
    }
}

namespace Amazon.S3.Model
{
    public enum Protocol { HTTP, HTTPS }

    public class GetObjectRequest
    {
        public string BucketName { get; set; }
        public string Key { get; set; }

        public GetObjectRequest WithBucketName(string bucketName)
        {
            BucketName = bucketName;
            return this;
        }

        public GetObjectRequest WithKey(string key)
        {
            Key = key;
            return this;
        }
    }

    public class GetObjectResponse : IDisposable
    {
        readonly HttpResponseMessage response;

        internal GetObjectResponse(HttpResponseMessage response)
        {
            this.response = response;
            ResponseStream = response.Content.ReadAsStream();
        }

        public Stream ResponseStream { get; private set; }

        public void Dispose()
        {
            response.Dispose();
        }
    }
}

namespace Amazon.S3.IO
{
    public class S3FileInfo
    {
        readonly AmazonS3Client client;
        readonly string bucket, key;

        public S3FileInfo(AmazonS3Client client, string bucket, string key)
        {
            this.client = client;
            this.bucket = bucket;
            this.key = key;
        }

        public bool Exists
        {
            get
            {
                using (HttpResponseMessage response = client.Send(HttpMethod.Head, bucket, key))
                    return response.IsSuccessStatusCode;
            }
        }
    }
}
