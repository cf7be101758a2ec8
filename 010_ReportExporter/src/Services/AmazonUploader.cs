/*
 * Uploads a local file to an S3 bucket and returns a URL for it, or null if anything fails. The
 * file is read fully into memory and then handed to the SDK's TransferUtility, using credentials
 * from app settings. Failures are logged through the shared "ReportLogger" and are not thrown to
 * the caller.
 */
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Transfer;
using Amazon.Runtime;
using NLog;
using System.Configuration;
using System;
using System.IO;

namespace ReportExporter.Services
{
    public class AmazonUploader
    {
        /// <summary>
        /// Serves as the upload target and as the host prefix of the returned link, so changing it
        /// moves both together.
        /// </summary>
        private const string bucketName = "ixnevex-reports";

        private readonly ILogger _logger = LogManager.GetLogger("ReportLogger");

        public async Task<string> UploadFile(string file, string key)
        {
            try
            {

                using FileStream fileStream = new FileStream(file, FileMode.Open);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                   
                    // The access and secret keys are read from the AWSAccessKey and AWSSecretKey
                    // app settings on every call, and a new client is built each time.
                    var credentials = new BasicAWSCredentials(ConfigurationManager.AppSettings["AWSAccessKey"], ConfigurationManager.AppSettings["AWSSecretKey"]);
                    using (var client = new AmazonS3Client(credentials, Amazon.RegionEndpoint.USEast1))
                    {
                        fileStream.CopyTo(memoryStream);

                        // Public-read lets the plain link built below be fetched without signing
                        // or credentials.
                        var uploadRequest = new TransferUtilityUploadRequest
                        {
                            InputStream = memoryStream,
                            Key = key,
                            BucketName = bucketName,
                            StorageClass = S3StorageClass.Standard,
                            CannedACL = S3CannedACL.PublicRead,
                            ContentType = "binary/octet-stream"
                        };

                        var fileTransferUtility = new TransferUtility(client);
                        await fileTransferUtility.UploadAsync(uploadRequest);

                        // This is a virtual-hosted style URL with the key inserted as-is, so key
                        // reports/a.pdf gives the bucket host followed by /reports/a.pdf.
                        string link = "https://" + bucketName + ".s3.amazonaws.com/" + key;
                        _logger.Info("{Class} : {Method}, File Uploaded Link: {fileLink}.",
                                        "AmazonUploader",
                                        "UploadFile",
                                        link);
                        return link;
                    }
                }
            }
            catch (AmazonS3Exception se)
            {
                // S3 service errors are logged apart from all other failures, such as a missing
                // file, network trouble or bad settings. Both paths return null, so callers must
                // check for it.
                _logger.Error("AmazonS3Exception : Unable to Upload File : {file}", file);
                _logger.Error(se, se.Message);
                return null;
            }
            catch (Exception ex)
            {
                _logger.Error("Uploader : Unable to Upload File : {file}", file);
                _logger.Error(ex, ex.Message);
                return null;
            }
        }
    }
}
