using System;
using System.Collections.Specialized;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Net
{
    /// <summary>
    /// An implementation of the <see cref="CookieAwareWebClient"/> class that exchanges JSON with a REST API.
    /// </summary>
    public class JsonAwareWebClient : CookieAwareWebClient
    {
        /// <summary>
        /// Create a new instance of <see cref="JsonAwareWebClient"/>.
        /// </summary>
        public JsonAwareWebClient()
            : base()
        {
            // By default, .NET tries to guess an encoding for strings.  We do not want that guess because it gives
            // us the wrong result back a lot of the time.  Here we say we already know what the encoding is.
            this.Encoding = Encoding.UTF8;
        }

        /// <summary>
        /// Perform a GET requesting JSON from the specified URL, then deserializing it into type T.
        /// </summary>
        /// <typeparam name="T">The type of object that will be deserialized and returned.</typeparam>
        /// <param name="requestRelativeUrl">
        /// The URL, relative to the base address, to GET.
        /// </param>
        /// <param name="logManager">
        /// If an <see cref="ILogManager"/> is provided, response messages will be logged at Debug.
        /// </param>
        protected T Get<T>(string requestRelativeUrl, ILogManager logManager = null)
        {
            // DownloadString decodes using the client's Encoding, which the constructor fixes to
            // UTF-8.
            var responseString = DownloadString(requestRelativeUrl);
            // Only Get logs responses, and only when a log manager is supplied; the full body is
            // written, so large responses give large log entries.
            logManager?.WriteDebug("responseString : " + responseString);
            return JsonTranslate<T>(responseString);
        }

        /// <summary>
        /// Perform a POST using an APPLICATION/X-WWW-FORM-URLENCODED request, receiving JSON from a specified URL
        /// that is then deserialized into a type T.
        /// </summary>
        /// <param name="requestRelativeUrl">
        /// The URL, relative to the base address, to POST.
        /// </param>
        /// <param name="parameters">
        /// A <see cref="NameValueCollection"/> comprising the POST parameters.
        /// </param>
        /// <typeparam name="T">The type to which the JSON response will bet deserialized.</typeparam>
        protected T Post<T>(string requestRelativeUrl, NameValueCollection parameters)
        {
            // The parameters are sent form-encoded; only the response is treated as JSON.
            byte[] responseArray = UploadValues(requestRelativeUrl, "POST", parameters);
            // UploadValues returns raw bytes, so they are decoded here explicitly as UTF-8,
            // matching the Encoding set in the constructor.
            return JsonTranslate<T>(new UTF8Encoding().GetString(responseArray));
        }

        /// <summary>
        /// Perform a POST using APPLICATION/JSON, serializing an object.
        /// </summary>
        /// <param name="requestRelativeUrl">
        /// The URL, relative to the base address, to POST.
        /// </param>
        /// <param name="obj">
        /// The object to be serialized to JSON.
        /// </param>
        protected void Post(string requestRelativeUrl, object obj)
        {
            // Bodies are indented by default because no caller here passes false; this changes
            // only whitespace, not meaning.
            string asJson = JsonTranslate(obj);
            UploadString(requestRelativeUrl, "POST", asJson);
        }

        /// <summary>
        /// Perform a POST using APPLICATION/JSON, serializing an object, and deserializing the JSON response.
        /// </summary>
        /// <typeparam name="T">The type of object returned from the POST.</typeparam>
        /// <param name="requestRelativeUrl">
        /// The URL, relative to the base address, to POST.
        /// </param>
        /// <param name="obj">
        /// The object to be serialized to JSON.
        /// </param>
        protected T Post<T>(string requestRelativeUrl, object obj)
        {
            // The request body is UTF-8 through the client's Encoding, and the response is
            // deserialized with the local-time date rule.
            string asJson = JsonTranslate(obj);
            return JsonTranslate<T>(UploadString(requestRelativeUrl, "POST", asJson));
        }

        /// <summary>
        /// Perform a PUT using APPLICATION/JSON, serializing an object.
        /// </summary>
        /// <param name="requestRelativeUrl">
        /// The URL, relative to the base address, to PUT.
        /// </param>
        /// <param name="obj">
        /// The object to be serialized to JSON.
        /// </param>
        protected void Put(string requestRelativeUrl, object obj)
        {
            // The PUT response body is ignored; use Put<T> when the server returns data.
            string asJson = JsonTranslate(obj);
            UploadString(requestRelativeUrl, "PUT", asJson);
        }

        /// <summary>
        /// Perform a PUT using APPLICATION/JSON, serializing an object, and deserializing the JSON response.
        /// </summary>
        /// <typeparam name="T">The type of object returned from the PUT.</typeparam>
        /// <param name="requestRelativeUrl">
        /// The URL, relative to the base address, to PUT.
        /// </param>
        /// <param name="obj">
        /// The object to be serialized to JSON.
        /// </param>
        protected T Put<T>(string requestRelativeUrl, object obj)
        {
            string asJson = JsonTranslate(obj);
            return JsonTranslate<T>(UploadString(requestRelativeUrl, "PUT", asJson));
        }

        /// <summary>
        /// Perform a DELETE using APPLICATION/JSON, serializing an object instance.
        /// </summary>
        /// <param name="requestRelativeUrl">
        /// The URL, relative to the base address, to DELETE.
        /// </param>
        /// <param name="obj">
        /// An object to be serialized as JSON.
        /// </param>
        protected void Delete(string requestRelativeUrl, object obj)
        {
            // This DELETE carries a JSON body, unlike the overloads that send an empty string.
            string asJson = JsonTranslate(obj);
            UploadString(requestRelativeUrl, "DELETE", asJson);
        }

        /// <summary>
        /// Perform a DELETE using APPLICATION/JSON, not sending any additional request payload.
        /// </summary>
        /// <param name="requestRelativeUrl">
        /// The URL, relative to the base address, to DELETE.
        /// </param>
        protected void Delete(string requestRelativeUrl)
        {
            // UploadString rejects a null body, so an empty string is passed to send a DELETE with
            // no payload.
            UploadString(requestRelativeUrl, "DELETE", "");
        }

        /// <summary>
        /// Perform a DELETE using APPLICATION/JSON, not sending any request payload,
        /// and returning a deserialized type T.
        /// </summary>
        /// <param name="requestRelativeUrl">
        /// The URL, relative to the base address, to DELETE.
        /// </param>
        protected T Delete<T>(string requestRelativeUrl)
        {
            // The response body is deserialized, so it must be valid JSON for T.
            return JsonTranslate<T>(UploadString(requestRelativeUrl, "DELETE", ""));
        }
        
        /// <summary>
        /// Perform a JSON deserialization of a string for the specified type T.
        /// </summary>
        protected static T JsonTranslate<T>(string data)
        {
            // With MicrosoftDateFormat a value like "\/Date(0)\/" counts milliseconds from the
            // Unix epoch in UTC. Local handling then shifts it to this machine's zone, so on a
            // UTC+2 machine it reads 1970-01-01 02:00.
            return JsonConvert.DeserializeObject<T>(data, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore, // Handle loops in the object model.
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat, // Format dates in the Microsoft JSON date format.
                DateTimeZoneHandling = DateTimeZoneHandling.Local // Convert times to local time.
            });
        }

        /// <summary>
        /// Serialize an object to JSON.
        /// </summary>
        /// <param name="obj">The object to be serialized.</param>
        /// <param name="indented">Indicate whether the JSON text should be written in a newline-delimited, indented manner.</param>
        protected static string JsonTranslate(object obj, bool indented = true)
        {
            // Times are written as UTC but read back as local time (see the reading overload), so
            // a DateTime sent and then returned by the server comes back with a different Kind and
            // clock value.
            return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore, // Handle loops in the object model.
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat, // Format dates in the Microsoft JSON date format.
                DateTimeZoneHandling = DateTimeZoneHandling.Utc // Use UTC for all times.
            });
        }

        /// <summary>
        /// Create the web request with a JSON content type, unless it already has a content type.
        /// </summary>
        protected override System.Net.WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);

            // Every request this client builds gets the JSON content type unless it already has one,
            // as UploadValues gives its form posts. The check lets a null from the base pass through unchanged.
            if (request != null && request.ContentType == null)
                request.ContentType = "application/json";

            return request;
        }
    }
}
