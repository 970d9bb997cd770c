/*
 * Sends a request object to the web API and reads its JSON envelope back. execute serializes the
 * subclass's public properties with enums written as names, then adds the auth block and, if
 * absent, the user id. It posts the result as UTF-8 JSON to the URL built from the protocol, the
 * ApiAddress setting and the subclass's endPoint. On a WebException it either rethrows or, when
 * infiniteRetryOnWebException is set, waits five seconds and posts the same bytes again with no
 * retry limit. Response, Error and the Describe types are plain deserialization targets.
 */
using EvveLio.Utilities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Security.Cryptography;
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Request
{
    /// <summary>
    /// A call to the web API: POST {Protocol}://{ApiAddress}/{endPoint} with the auth and the
    /// request's public properties as JSON; the reply is {"result": ..., "error": {code, message}}.
    /// </summary>
    [ComVisible(false)]
    public abstract class RequestParams<T>
    {
        internal abstract string endPoint { get; }
        /// <summary>
        /// Not serialized, being internal, so it shapes retry behavior without appearing in the
        /// body.
        /// </summary>
        internal bool infiniteRetryOnWebException;

        public Response<T> execute(string token, string tokenSecret, long userId)
        {
            JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings() { Converters = { new StringEnumConverter() } });
            // Only public members are serialized, so endPoint and the retry flag stay out of the
            // body.
            JObject body = JObject.FromObject(this, serializer);
            // The timestamp is taken once here, so every retry resends the same app_time.
            body["auth"] = JObject.FromObject(new Auth(token, tokenSecret, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), RequestConfig.APP_VERSION), serializer);
            // Added only when the body has no user_id key at all. A request that declares its own
            // user_id property keeps it, even if its value is null.
            if (body["user_id"] == null) body["user_id"] = userId;
            // The body is built once before the loop, and every attempt sends identical bytes.
            byte[] data = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            string url = RequestConfig.Protocol + "://" + ConfigurationManager.AppSettings["ApiAddress"] + "/" + endPoint;

            while (true)
            {
                try
                {
                    HttpWebRequest request = RequestFactory.getStandardRequest(url, data.Length);
                    request.ContentType = "application/json";
                    using (Stream s = request.GetRequestStream())
                    {
                        s.Write(data, 0, data.Length);
                    }
                    using (WebResponse response = request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        // The whole envelope is deserialized, so an API-level error comes back in
                        // error rather than being thrown. Error HTTP statuses surface from
                        // GetResponse as WebException.
                        return JsonConvert.DeserializeObject<Response<T>>(reader.ReadToEnd(), new StringEnumConverter());
                    }
                }
                catch (WebException)
                {
                    // Rethrows with the original stack when retrying is off. Exceptions other than
                    // WebException are never caught here.
                    if (!infiniteRetryOnWebException) throw;
                    Thread.Sleep(5000);
                }
            }
        }
    }

    [ComVisible(false)]
    public class Response<T>
    {
        public T result { get; set; }
        public Error error { get; set; }
    }

    [ComVisible(false)]
    public class Error
    {
        public long code { get; set; }
        public string message { get; set; }
    }

    [ComVisible(false)]
    public class DescribeResult
    {
        public string name { get; set; }
        public string version { get; set; }
        public string description { get; set; }
        public List<DescribeInputParameter> parameters { get; set; }
        public List<DescribeReturnParamter> returns { get; set; }
    }

    [ComVisible(false)]
    public class DescribeInputParameter
    {
        public string field { get; set; }
        public bool required { get; set; }
        public string data_type { get; set; }
        public string description { get; set; }
        public object example { get; set; }
        public List<DescribeInputParameter> parameters { get; set; }
    }

    [ComVisible(false)]
    public class DescribeReturnParamter
    {
        public string field { get; set; }
        public string data_type { get; set; }
        public string description { get; set; }
        public object example { get; set; }
        public List<DescribeReturnParamter> parameters { get; set; }
    }
}
