/*
 * Uploads a stream to a Google Cloud Storage bucket as a single multipart form POST, using the
 * fields of a GoogleSignedUpload. upload writes the signed form fields and the file-part heading,
 * then copies the stream in 8 KB chunks with progress callbacks, then writes the footer. It sends
 * an exact Content-Length and logs the response. beginUpload runs upload on a pool thread through
 * AsyncHelper<bool>. Any failure is logged and then rethrown.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using EvveLio.Request.RequestObjects;
using EvveLio.Utilities;
using EvveLio.Async;
using MellaTix.Utilities;

namespace EvveLio.DataTransfer
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GoogleUploader
    {
        public delegate void UploadProgressChangedHandler(object sender, UploadProgressEventArgs args);

        public static IAsyncResult beginUpload(Stream dataStream, GoogleSignedUpload signedUpload, long uploadSize, string checksum,
            AsyncCallback cb,
            UploadProgressChangedHandler progressChangedHandler,
            object userState)
        {
            // Exceptions that upload rethrows are captured in the returned AsyncResult instead of
            // surfacing to the caller here.
            return AsyncHelper<bool>.beginExecute(() =>
           {
               return GoogleUploader.upload(dataStream, signedUpload, uploadSize, checksum, progressChangedHandler, userState);
           }, cb);
        }

        public static bool endUpload(IAsyncResult asyncResult)
        {
            return true;
        }

        public static bool upload(Stream dataStream, GoogleSignedUpload signedUpload, long uploadSize, string checksum,
            UploadProgressChangedHandler progressChangedHandler,
            object userState)
        {
            // A zero or negative size sends no request at all and reports success.
            if (uploadSize <= 0)
            {
                return true;
            }

            try
            {
                string identifierKey = "----";

                // The boundary is a fixed prefix followed by the tick count, e.g. "----123456789".
                // The same string goes to both the request factory and the body builders, so they
                // must stay identical.
                string formBoundary = (identifierKey + Environment.TickCount.ToString());
                HttpWebRequest request = GoogleUploader.createGoogleUploadRequest(signedUpload, formBoundary);

                // This one args object is reused and changed for every progress callback, so a
                // handler must copy any values it wants to keep.
                UploadProgressEventArgs progressArgs = new UploadProgressEventArgs(0, 0, uploadSize, userState);

                // form restrictions

                MultipartFormDictionary formPartDict = new MultipartFormDictionary();
                formPartDict["key"] = signedUpload.key;
                formPartDict["bucket"] = signedUpload.bucket;
                formPartDict["GoogleAccessId"] = signedUpload.GoogleAccessId;
                formPartDict["acl"] = signedUpload.acl;
                formPartDict["policy"] = signedUpload.policy;
                formPartDict["signature"] = signedUpload.signature;
                // The file-part heading is appended after the signed fields, so the streamed bytes
                // become the last part before the footer.
                string formParts = formPartDict.toFormParts(formBoundary) + RequestFactory.getMultiPartFileHeading(checksum, formBoundary);
                byte[] formPartsBytes = Encoding.UTF8.GetBytes(formParts);

                string footer = RequestFactory.getMultiPartFormFooter(formBoundary);
                string dbg = formParts + footer;
                byte[] footerBytes = Encoding.UTF8.GetBytes(footer);

                request.SendChunked = false;
                // With chunking off, the bytes written must equal this total exactly, or the
                // request fails. For example, a 1000-byte upload with a 400-byte heading and a
                // 50-byte footer needs 1450. uploadSize must therefore match the bytes the stream
                // will yield.
                request.ContentLength = uploadSize + formPartsBytes.Length + footerBytes.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(formPartsBytes, 0, formPartsBytes.Length);

                    long transferred = 0;
                    int readBytes;
                    int bufferSize = 1024 * 8;
                    byte[] buffer = new byte[bufferSize];
                    // Reads up to 8192 bytes at a time until Read returns 0. The handler runs on
                    // the uploading thread, with incrementTransferred set to the chunk size and
                    // transferred set to the running total.
                    while ((readBytes = dataStream.Read(buffer, 0, bufferSize)) != 0)
                    {
                        if (readBytes > 0)
                        {
                            requestStream.Write(buffer, 0, readBytes);
                            transferred += readBytes;
                            progressArgs.incrementTransferred = readBytes;
                            progressArgs.transferred += readBytes;

                            if (progressChangedHandler != null)
                            {
                                progressChangedHandler(null, progressArgs);
                            }
                        }
                    }

                    //write footer
                    requestStream.Write(footerBytes, 0, footerBytes.Length);
                }

                // GetResponse throws WebException for error status codes, which the handler below
                // catches. On success the status code and body are logged.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader responseStreamReader = new StreamReader(responseStream))
                        {
                            string result = response.StatusCode + ": " + responseStreamReader.ReadToEnd();

                            LoggerM.logMessage(result, LoggerM.LogFile.UPLOAD_GS);
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                LoggerM.logException(ex, LoggerM.LogFile.UPLOAD_ERROR_GS);

                // ex.Response is null when no response arrived, as with a timeout. The resulting
                // exception is swallowed so that the original error still propagates.
                try
                {
                    using (Stream responseStream = ex.Response.GetResponseStream())
                    {
                        using (StreamReader responseStreamReader = new StreamReader(responseStream))
                        {
                            string result = responseStreamReader.ReadToEnd();

                            LoggerM.logMessage(result, LoggerM.LogFile.UPLOAD_ERROR_GS);
                        }
                    }
                }
                catch (Exception) { }

                // A bare throw keeps the original stack trace.
                throw;
            }
            catch (Exception ex)
            {
                LoggerM.logException(ex, LoggerM.LogFile.UPLOAD_ERROR_GS);
                throw;
            }

            return true;
        }

        public static HttpWebRequest createGoogleUploadRequest(GoogleSignedUpload signedUpload, string formBoundary)
        {
            string uploadUrl = string.Format("https://{0}.storage.googleapis.com", signedUpload.bucket);

            HttpWebRequest request = RequestFactory.getMultipartRequest(uploadUrl, formBoundary, 0);
            // A timeout of Int32.MaxValue milliseconds removes any practical limit on waiting for
            // the request stream and the response.
            request.Timeout = Int32.MaxValue;
            request.KeepAlive = true;

            return request;
        }
    }
}
