/*
 * Holds two static helpers shared by the disk shadows: a SHA-256 hex hash of a path, used as the
 * HashKey prefix for cache keys, and a check that classifies an exception as network-related by
 * its type, looking through AggregateException and inner exceptions.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Amazon.Runtime;
using Microsoft.WindowsAzure.Storage;
using Polly;
using VirtFsService.Common.Caching;
using Grpc.Core;
using Google;
using ZenroRio.Extensions;


namespace ZenroRio.DiskShadow
{
    public static class DiskShadowHelper
    {
        public static string CalculateHash(string remotePath)
        {
            // The same path always yields the same key. A null path makes GetBytes throw
            // ArgumentNullException.
            using (SHA256CryptoServiceProvider cryptoServiceProvider = new SHA256CryptoServiceProvider())
                return cryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(remotePath)).ToHex(true);
        }

        /// <summary>
        /// Determines whether an exception indicates internet connectivity issues.
        /// </summary>
        public static bool IsNetworkException(Exception e)
        {
            if (e == null) return false;

            // Direct exception type checks
            if (e is SocketException || 
                e is HttpRequestException || 
                e is WebException ||
                e is StorageException ||
                e is AmazonServiceException)
            {
                return true;
            }

            // Check AggregateException (commonly wraps network exceptions)
            if (e is AggregateException aggEx)
            {
                // An AggregateException counts as network-related if any one of its inner
                // exceptions does.
                return aggEx.InnerExceptions.Any(IsNetworkException);
            }

            // Check inner exceptions recursively
            return e.InnerException != null && IsNetworkException(e.InnerException);
        }
    }
}
