/*
 * Delivers user state change messages to one of several configured FlexDisk servers over REST. The
 * constructor parses a comma-separated list of URIs that carry login credentials in their
 * user-info part. It also adds a process-wide certificate callback that accepts certificates with
 * policy errors when the request host is in that list. SendUserEvent goes through the hosts in the
 * order Shuffle leaves them; for each host, Login posts the credentials and returns a RestClient
 * that holds the session cookie, then the event is posted. The first success ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using FlexDiskMessages.Extensions;
using FlexDiskMessages.Vmware;
using Ninject.Extensions.Logging;
using RestSharp;

namespace BrivoTra.FlexDisk
{
    public class FlexDiskClient : IFlexDiskClient
    {
        private ILogger _logger;
        /// <summary>
        /// Read by the send loop and by the certificate callback, which captures this instance.
        /// </summary>
        private List<Uri> _flexDiskUris = new List<Uri>();

        public FlexDiskClient(ILogger logger, string hostList)
        {
            _logger = logger;

            var decryptedList = hostList.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

            foreach(var hostEntry in decryptedList)
            {
                var uri = new Uri(hostEntry);
                _flexDiskUris.Add(uri);
            }

            //This will allow us to trust FlexDisk self-signed certs.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
            {
                // A certificate that validates cleanly is accepted for any host, not only the
                // configured ones.
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }

                // Requests made through HttpWebRequest pass it as the sender; any other sender
                // with a policy error is rejected.
                var webRequest = sender as HttpWebRequest;
                if (webRequest == null || webRequest.RequestUri == null)
                {
                    return false;
                }

                // Matches on host name only, ignoring scheme, port and credentials.
                return _flexDiskUris.Any(u => string.Equals(u.Host, webRequest.RequestUri.Host, StringComparison.OrdinalIgnoreCase));
            };
        }

        public bool SendUserEvent(UserStateChangeMessage eventInformation)
        {
            _logger.Info("Sending user state change message for: " + eventInformation.UserName + " on " + eventInformation.MachineName + " to FlexDisk.");

            _flexDiskUris.Shuffle();

            foreach (var flexDiskUri in _flexDiskUris)
            {
                // Logs in again for every host on every send; null means missing credentials, a
                // rejected login or an exception.
                var client = Login(flexDiskUri);

                if (client == null)
                {
                    _logger.Warn("Login to FlexDisk host: " + flexDiskUri.Host + " failed. Please check your credentials. Trying additional hosts if given.");
                    continue;
                }

                _logger.Info("Sending user event request to host using FlexDisk server: " + flexDiskUri.Host + ".");

                try
                {
                    var request = new RestRequest("/api/userevents", Method.POST);
                    request.AddHeader("Accept", "text/html");
                    request.AddJsonBody(eventInformation);

                    // HTTP error statuses and transport failures surface through IsSuccessful
                    // rather than as exceptions, and either case moves on to the next host.
                    var response = client.Execute(request);

                    if (!response.IsSuccessful)
                    {
                        _logger.Error($"Request to send event information was not successful. Status code: {response.StatusCode}. Content: {response.Content}");
                        continue;
                    }

                    _logger.Info("Successfully sent user event request to host: " + flexDiskUri.Host + ".");
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error occurred during event request. Error: {ex}");
                }
            }

            // Reached when the host list is empty or every host failed at login or at the post.
            return false;
        }

        protected RestClient Login(Uri flexDiskUri)
        {
            var uri = flexDiskUri;

            _logger.Info("Selected FlexDisk host: " + uri.Host + ". Authenticating.");

            // The container keeps the cookie the login response sets, so the event request made
            // later on the same client carries the session.
            var cookies = new CookieContainer();
            var client = new RestClient(uri.AbsoluteUri);
            client.CookieContainer = cookies;

            var request = new RestRequest("/login/", Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Accept", "text/html");
            var credentials = uri.UserInfo.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);

            if (credentials == null || credentials.Length < 2)
            {
                _logger.Error("No credentials were able to be gotten for FlexDisk host: " + uri.Host + ".");
                return null;
            }
            
            var userInfo = new FlexDiskCredentials
            {
                Username = credentials[0],
                Password = credentials[1]
            };

            _logger.Info("Authenticating to host " + uri.Host + ".");

            try
            {
                request.AddJsonBody(userInfo);
                var response = client.Execute(request);

                if (!response.IsSuccessful)
                {
                    _logger.Error($"Login request was not successful. Status code: {response.StatusCode}. Content: {response.Content}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Error occurred during login request. Error: {ex}");
                return null;
            }

            return client;
        }
    }
}
