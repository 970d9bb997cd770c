/*
 * Builds HttpWebRequest objects for POSTs: multipart form uploads, with helpers for the part
 * header and closing boundary bytes, and URL-encoded form posts. Both builders change process-wide
 * ServicePointManager settings, raise the host's connection limit to 32, use no proxy and turn off
 * keep-alive and write buffering. When no length is given they send the body chunked. Before its
 * first standard request the factory turns on lenient header parsing through reflection.
 */
using System;
using System.Net;
using System.Text;
using System.Web;
using System.Reflection;
using System.Configuration;
using MellaTix.Utilities;

namespace EvveLio.Utilities
{
	static class RequestFactory
	{
		private static bool unsafeHeadersSet = false;

		public static HttpWebRequest getMultipartRequest(string url, string boundary, long contentLength = 0)
		{
			HttpWebRequest request = null;
			Uri uriReq = new Uri(url);
			// These ServicePointManager settings are global and affect every later request in the
			// process. With Expect100Continue off, the body is sent without waiting for a 100
			// Continue reply.
			ServicePointManager.Expect100Continue = false;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
			ServicePointManager.MaxServicePointIdleTime = 10000;
			ServicePoint sp = ServicePointManager.FindServicePoint(uriReq);
			sp.ConnectionLimit = 32;
			request = (HttpWebRequest)HttpWebRequest.Create(uriReq);
			request.Proxy = null;
			request.Method = "POST";
			request.ContentType = "multipart/form-data; boundary=" + boundary;
			// With write buffering off, the body is streamed, so it needs either a length or
			// chunking. A length of 2048 sets Content-Length and turns chunking off, while 0
			// leaves no length and sends chunked.
			if (contentLength > 0)
				request.ContentLength = contentLength;
			request.SendChunked = contentLength == 0;
			request.Timeout = 10 * 60 * 1000;
			request.AllowWriteStreamBuffering = false;
			request.KeepAlive = false;
			return request;
		}

		public static byte[] getMultiPartFileHeading(string filename, string boundary)
		{
			// The filename is used as both the field name and the file name. After the blank line
			// the caller writes the file bytes and then the footer.
			string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}\r\n\r\n",
				boundary, filename, filename, "application/octet-stream");
			return Encoding.UTF8.GetBytes(header);
		}

		public static byte[] getMultiPartFormFooter(string boundary)
		{
			// The leading CRLF ends the file data, and the trailing "--" marks the final boundary.
			return Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
		}

		internal static HttpWebRequest getStandardRequest(string url, long contentLength)
		{
			// The flag becomes true only when the reflection succeeds, so a failed attempt is
			// tried again on the next call.
			if (!unsafeHeadersSet)
			{
				unsafeHeadersSet = SetAllowUnsafeHeaderParsing20();
			}

			HttpWebRequest request = null;
			Uri uriReq;
			// For a malformed URL the error is logged and null returned, so callers must check for
			// null.
			try
			{
				uriReq = new Uri(url);
			}
			catch (Exception ex)
			{
				LoggerM.logException(ex, LoggerM.LogFile.CLIENT);
				return null;
			}
			ServicePointManager.Expect100Continue = false;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
			ServicePoint sp = ServicePointManager.FindServicePoint(uriReq);
			sp.ConnectionLimit = 32;
			request = (HttpWebRequest)HttpWebRequest.Create(uriReq);
			request.Proxy = null;
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			if (contentLength > 0)
				request.ContentLength = contentLength;
			request.SendChunked = contentLength == 0;
			request.Timeout = 10 * 60 * 1000;
			request.AllowWriteStreamBuffering = false;
			request.KeepAlive = false;
			return request;
		}

		/// <summary>
		/// Sets the private useUnsafeHeaderParsing field on the internal System.Net settings
		/// section, which has the effect of the configuration option of the same name. It returns
		/// true only if the assembly, type, instance and field were all found.
		/// </summary>
		private static bool SetAllowUnsafeHeaderParsing20()
		{
			//Get the assembly that contains the internal class
			Assembly aNetAssembly = Assembly.GetAssembly(
						typeof(System.Net.Configuration.SettingsSection));
			if (aNetAssembly != null)
			{
				//Use the assembly in order to get the internal type for
				// the internal class
				Type aSettingsType = aNetAssembly.GetType(
					  "System.Net.Configuration.SettingsSectionInternal");
				if (aSettingsType != null)
				{
					//Use the internal static property to get an instance
					// of the internal settings class. If the static instance
					// isn't created allready the invokation will create it
					object anInstance = aSettingsType.InvokeMember("Section",
					  BindingFlags.Static | BindingFlags.GetProperty |
					  BindingFlags.NonPublic, null, null, new object[] { });

					//If the instance was allready created (or was just created)
					// then set the private memeber value
					// useUnsafeHeaderParsing = true
					if (anInstance != null)
					{
						FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField(
						  "useUnsafeHeaderParsing", BindingFlags.NonPublic |
						  BindingFlags.Instance);
						if (aUseUnsafeHeaderParsing != null)
						{
							aUseUnsafeHeaderParsing.SetValue(anInstance, true);
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
