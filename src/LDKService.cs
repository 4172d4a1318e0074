namespace LicenseManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.Text;

    /// <summary>
    /// Provides access to the Syrario Online License Center API.
    /// </summary>
    internal partial class LDKService
    {
        /// <summary>
        /// The timeout value in milliseconds for the request in <see cref="LDKService.HttpPost"/> method.
        /// The default value is 30000 (30 seconds).
        /// </summary>
        public static int Timeout = 30000; // 30 [sec]

        #region API URL, API Name
        /// <summary>
        /// Every API path is appended to this base URL, so it must keep its trailing slash. The
        /// environment variable LICENSE_CENTER_URL, read once, points it at another center.
        /// </summary>
        private static readonly string BaseURL = (Environment.GetEnvironmentVariable("LICENSE_CENTER_URL") ?? "https://activation-host.example/").TrimEnd('/') + "/";

        /// <summary>
        /// Gets or sets the client GUID for the syrario license management.
        /// </summary>
        public static string ClientGUID;

        /// <summary>
        /// Gets or sets the <see cref="System.Net.IWebProxy"/> object for the specified end-point.
        /// </summary>
        public static IWebProxy Proxy;
        #endregion

        #region Syrario Online License Center API
        // Licensing
        //--------------------------------------------
        public static LicensingResult Licensing(bool userMode, string c2v)
        {
            // The server expects C2V as Base64 of its UTF-8 bytes and returns V2C in the same
            // form. For example, "abc" is sent as "YWJj". A null V2C throws ArgumentNullException,
            // and malformed Base64 throws FormatException.
            Dictionary<string, string> @params = CreateCommonParameters();
            // The common keys never include UserMode or C2V. Adding a key that already exists
            // would throw ArgumentException.
            @params.Add("UserMode", userMode.ToString());
            @params.Add("C2V", EncodeBase64(c2v));

            var result = HttpPost<LicensingResult>(BaseURL + "v2/Manager/Licensing", @params);
            var v2c = Convert.FromBase64String(result.V2C);

            result.V2C = Encoding.UTF8.GetString(v2c);
            return result;
        }
        #endregion

        #region Connection test
        /// <summary>Checks if the server can be reached.</summary>
        /// <returns><see lang="true"/> if the server can be reached; otherwise <see lang="false"/>.</returns>
        public static bool Ping()
        {
            try
            {
                // Any exception gives false. That includes an LDKServiceException, so true means
                // the server answered 204 No Content.
                var @params = CreateCommonParameters();
                return GetRespose(CreateGetRequest(BaseURL + "Ping", @params));
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Request methods

        /// <summary>
        /// Sends a GET request and gets a response.
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="params">URL parameters</param>
        /// <returns>
        /// <see langword="true"/> if the API call succeeded. Otherwise throws an exception.
        /// </returns>
        /// <exception cref="LDKServiceException">
        /// An error returns from the API.
        /// </exception>
        /// <exception cref="WebException">
        /// A network transmission error occurred, such as faulty DNS, no connection or timeout.
        /// </exception>
        private static bool HttpGet(string url, Dictionary<string, string> @params)
        {
            return GetRespose(CreateGetRequest(url, @params));
        }

        /// <summary>
        /// Sends a GET request and gets a response.
        /// </summary>
        /// <typeparam name="TResult">The type of object returned in response.</typeparam>
        /// <param name="url">URL</param>
        /// <param name="params">URL parameters</param>
        /// <returns>
        /// The HTTP response data if the API call succeeded. Otherwise throws an exception.
        /// </returns>
        /// <exception cref="LDKServiceException">
        /// An error returns from the API.
        /// </exception>
        /// <exception cref="WebException">
        /// A network transmission error occurred, such as faulty DNS, no connection or timeout.
        /// </exception>
        private static TResult HttpGet<TResult>(string url, Dictionary<string, string> @params) where TResult : new()
        {
            return GetRespose<TResult>(CreateGetRequest(url, @params));
        }

        /// <summary>
        /// Sends a POST request and gets a response.
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="params">URL parameters</param>
        /// <returns>
        /// <see langword="true"/> if the API call succeeded. Otherwise throws an exception.
        /// </returns>
        /// <exception cref="LDKServiceException">
        /// An error returns from the API.
        /// </exception>
        /// <exception cref="WebException">
        /// A network transmission error occurred, such as faulty DNS, no connection or timeout.
        /// </exception>
        private static bool HttpPost(string url, Dictionary<string, string> @params)
        {
            return GetRespose(CreatePostRequest(url, @params));
        }

        /// <summary>
        /// Sends a POST request and gets a response.
        /// </summary>
        /// <typeparam name="TResult">The type of object returned in response.</typeparam>
        /// <param name="url">URL</param>
        /// <param name="params">URL parameters</param>
        /// <returns>
        /// The HTTP response data if the API call succeeded. Otherwise throws an exception.
        /// </returns>
        /// <exception cref="LDKServiceException">
        /// An error returns from the API.
        /// </exception>
        /// <exception cref="WebException">
        /// A network transmission error occurred, such as faulty DNS, no connection or timeout.
        /// </exception>
        private static TResult HttpPost<TResult>(string url, Dictionary<string, string> @params) where TResult : new()
        {
            return GetRespose<TResult>(CreatePostRequest(url, @params));
        }

        /// <summary>
        /// Creates a HTTP GET request to be sent to the the Syrario REST API.
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="params">URL parameters</param>
        /// <returns>
        /// An <see cref="System.Net.HttpWebRequest"/> instance for GET request.
        /// </returns>
        /// <exception cref="UriFormatException">
        /// The URI specified (<paramref name="url"/> and <paramref name="params"/>) is not valid.
        /// </exception>
        private static HttpWebRequest CreateGetRequest(string url, Dictionary<string, string> @params)
        {
            var param = "?" + GetParametersString(@params);
            var request = (HttpWebRequest)WebRequest.Create(url + param);

            // Timeout is read when each request is built, so changing it affects only later
            // requests.
            request.Timeout = Timeout;
            // A null Proxy makes HttpWebRequest connect directly, without the system default
            // proxy.
            request.Proxy = Proxy;
            request.AutomaticDecompression = DecompressionMethods.GZip;

            request.Method = "GET";
            request.UserAgent = "Syrario LicenseManager/" + "9.0.0.20";
            request.Accept = "application/json";
            request.Headers.Add("Accept-Encoding", "gzip");
            request.Headers.Add("Accept-Language", "en-us, en");
            return request;
        }

        /// <summary>
        /// Creates a HTTP POST request to be sent to the the Syrario REST API.
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="params">URL parameters</param>
        /// <returns>
        /// An <see cref="System.Net.HttpWebRequest"/> instance for POST request.
        /// </returns>
        /// <exception cref="UriFormatException">
        /// The URI specified (<paramref name="url"/> and <paramref name="params"/>) is not valid.
        /// </exception>
        private static HttpWebRequest CreatePostRequest(string url, Dictionary<string, string> @params)
        {
            // ContentLength below must be the UTF-8 byte count, not the character count. Non-ASCII
            // text makes the two differ.
            var postdata = Encoding.UTF8.GetBytes(GetParametersString(@params));
            var request = (HttpWebRequest)WebRequest.Create(url);

            request.Timeout = Timeout;
            request.Proxy = Proxy;
            request.AutomaticDecompression = DecompressionMethods.GZip;

            request.Method = "POST";
            request.UserAgent = "Syrario LicenseManager/" + "9.0.0.20";
            request.Accept = "application/json";
            request.Headers.Add("Accept-Encoding", "gzip");
            request.Headers.Add("Accept-Language", "en-us, en");
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            request.ContentLength = postdata.Length;

            // With buffering off, ContentLength must be set before GetRequestStream or the write
            // fails. All headers must also be set before that call, because they cannot change
            // once the stream is open.
            request.AllowWriteStreamBuffering = false;

            // The connection is opened here, so a WebException or timeout can already come from
            // building the request.
            using (var postStream = request.GetRequestStream())
            {
                postStream.Write(postdata, 0, postdata.Length);
                postStream.Close();
            }

            return request;
        }

        private static bool GetRespose(HttpWebRequest request)
        {
            HttpWebResponse response = null;
            Stream responseStream = null;

            try
            {
                response = (HttpWebResponse)request.GetResponse();
                // Success is 204 only. Any other non-error status has its body read as an
                // ErrorResult and thrown.
                if (response.StatusCode == HttpStatusCode.NoContent)
				{
                    return true;
                }
                responseStream = response.GetResponseStream();
                throw new LDKServiceException((ErrorResult)new DataContractJsonSerializer(typeof(ErrorResult)).ReadObject(responseStream));
            }
            catch (WebException webex)
            {
                // Only HTTP error statuses carry an ErrorResult body. Timeouts, DNS failures and
                // lost connections are rethrown unchanged.
                if (webex.Status != WebExceptionStatus.ProtocolError) throw;
                response = (HttpWebResponse)webex.Response;
                // A 407 or a missing response is rethrown as the original WebException, so callers
                // can tell that proxy authentication was refused.
                if ((response != null) && (response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired))
                {
                    responseStream = response.GetResponseStream();
                    // If the body is not ErrorResult JSON, the serializer's exception propagates
                    // instead of the LDKServiceException.
                    throw new LDKServiceException((ErrorResult)new DataContractJsonSerializer(typeof(ErrorResult)).ReadObject(responseStream));
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // The response is disposed even when it came from the WebException.
                if (responseStream != null) responseStream.Dispose();
                if (response != null) response.Dispose();
            }
        }

        private static TResult GetRespose<TResult>(HttpWebRequest request) where TResult : new()
        {
            Stream responseStream = null;
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                // Only 200 OK is deserialized as TResult. ReadObject reads the whole body before
                // the finally block disposes the stream.
                if (response.StatusCode == HttpStatusCode.OK)
				{
                    responseStream = response.GetResponseStream();
                    return (TResult)new DataContractJsonSerializer(typeof(TResult)).ReadObject(responseStream);
                }
                responseStream = response.GetResponseStream();
                throw new LDKServiceException((ErrorResult)new DataContractJsonSerializer(typeof(ErrorResult)).ReadObject(responseStream));
            }
            catch (WebException webex)
            {
                // Every HTTP error status, 407 included, is read here as an ErrorResult body.
                if (webex.Status != WebExceptionStatus.ProtocolError) throw;
                response = (HttpWebResponse)webex.Response;
                responseStream = response.GetResponseStream();
                throw new LDKServiceException((ErrorResult)new DataContractJsonSerializer(typeof(ErrorResult)).ReadObject(responseStream));
            }
            finally
            {
                if (responseStream != null) responseStream.Dispose();
                if (response != null) response.Dispose();
            }
        }
        #endregion

        #region Utility
        private static Dictionary<string, string> CreateCommonParameters()
        {
            var @params = new Dictionary<string, string>();
            // Every call sends these five keys. Machine and user names are percent-escaped here
            // because they may contain spaces or non-ASCII characters. Hash, Size and GUID are
            // added unchanged.
            @params.Add("Hash", AssemblyUtility.GetAssemblyHash());
            @params.Add("Size", AssemblyUtility.GetAssemblySize().ToString());
            @params.Add("MachineName", Uri.EscapeDataString(Environment.MachineName));
            @params.Add("UserName", Uri.EscapeDataString(Environment.UserName));
            // This holds ClientGUID as it is at call time, and null if ClientGUID was never
            // assigned.
            @params.Add("GUID", LDKService.ClientGUID);
            return @params;
        }

        /* Base64 Encoding */
        private static string EncodeBase64(string text)
        {
            // For example, "é" becomes the UTF-8 bytes C3 A9, which encode as "w6k=".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /* Base64 Decoding */
        private static string DecodeBase64(string base64String)
        {
            var bytes = Convert.FromBase64String(base64String);
            return Encoding.UTF8.GetString(bytes);
        }
        #endregion
    }
}
