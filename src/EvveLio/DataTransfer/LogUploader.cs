/*
 * Uploads one log archive file to an Amazon S3 bucket through the AWS SDK's TransferUtility. It
 * names the object after the user and device, and it reports the outcome as a bool instead of
 * throwing.
 */
using System;
using System.Web;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Amazon.S3;
using Amazon.S3.Transfer;

using EvveLio.Hasher;
using EvveLio.Data.Managers;
using EvveLio.Data.Models;
using EvveLio.Request;
using EvveLio.Request.RequestObjects;
using EvveLio.Exceptions.Connection;
using EvveLio.Utilities;
using MellaTix.Utilities;
using Amazon;

namespace EvveLio.DataTransfer
{
	/* Uploads zipped Logs to the cloud*/
	[ComVisibleAttribute(false)]
	public static class LogUploader
	{
		// Uploads zip file to AWS
		public static bool uploadLogsToS3(string logFile, string logBucket, string userId, string deviceId, string awsKeyId, string awsSecretKey)
		{
			// Any exception is caught and turned into false, whether it comes from building the
			// client, from a missing file or from the transfer. Callers therefore cannot tell what
			// went wrong.
			try {
				using (var S3Client = new AmazonS3Client(awsKeyId, awsSecretKey)) {
					using (TransferUtility transferUtility = new TransferUtility(S3Client)) {

						TransferUtilityUploadRequest request = new TransferUtilityUploadRequest()
						{
							FilePath = logFile,
							BucketName = logBucket,
							Key = userId + "." + deviceId + ".zip",
						};
						transferUtility.Upload(request);
					}
				}
			}
			catch (Exception) {
				// nothing to do...
				return false;
			}
			// True is reached only when Upload returned without throwing.
			return true;
		}
	}
}
