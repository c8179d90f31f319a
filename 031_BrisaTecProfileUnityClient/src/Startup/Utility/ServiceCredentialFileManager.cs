/*
 * Stores a domain, username and password in a file as AES-encrypted text produced by
 * ProfileUnityAesUtil, and reads them back. The V1 pair writes and reads the ciphertext as plain
 * file text. The V2 pair first wraps that ciphertext in a BinaryFormatter stream and reads it back
 * through a binder that rejects every type it is asked to resolve. Each Read method only
 * understands files written by its matching Write method, and it relies on the same three-line
 * layout.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.Startup.Utility
{
    internal class ServiceCredentialFileManager : IServiceCredentialFileManager
    {
        private readonly ILogManager _logManager;

        public ServiceCredentialFileManager(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>
        /// The three values are joined one per line, with no break after the password, and the
        /// whole string is encrypted as one value.
        /// </summary>
        public void WriteV1(string file, string domain, string username, string password)
        {
            var sb = new StringBuilder();
            sb.AppendLine(domain);
            sb.AppendLine(username);
            sb.Append(password);

            var plainText = sb.ToString();

            var cipherText = ProfileUnityAesUtil.EncryptStringToStringAes(plainText);

            File.WriteAllText(file, cipherText);
        }

        public bool ReadV1(string file, out string domain, out string username, out string password)
        {
            // The out values are cleared first, so every false return leaves all three null.
            domain = null;
            username = null;
            password = null;

            if (File.Exists(file))
            {
                var cipherTextBytes = File.ReadAllText(file);

                var plainText = ProfileUnityAesUtil.DecryptStringFromStringAes(cipherTextBytes);

                // Writing "D", "u" and "p" gives "D\r\nu\r\np", which splits into three parts
                // mapped in order to domain, username and password.
                var split = plainText.Split(new[] {"\r\n"}, StringSplitOptions.None);
                // A decrypted text with fewer than two CRLF breaks is treated as an unreadable
                // file rather than an error.
                if (split.Length < 3)
                {
                    return false;
                }

                domain = split[0];
                username = split[1];
                password = split[2];

                _logManager.WriteDebug("found creds in file = " + file);

                return true;
            }

            _logManager.WriteDebug("could not find creds file = " + file);

            return false;
        }

        public void WriteV2(string file, string domain, string username, string password)
        {
            var sb = new StringBuilder();
            sb.AppendLine(domain);
            sb.AppendLine(username);
            sb.Append(password);

            var plainText = sb.ToString();

            var cipherText = ProfileUnityAesUtil.EncryptStringToStringAes(plainText);

            // The file holds the serialized ciphertext string rather than raw text, so ReadV1
            // cannot read V2 files.
            var bf = new BinaryFormatter();
            byte[] cipherTextBytes;
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, cipherText);
                cipherTextBytes = ms.ToArray();
            }

            File.WriteAllBytes(file, cipherTextBytes);
        }

        public bool ReadV2(string file, out string domain, out string username, out string password)
        {
            domain = null;
            username = null;
            password = null;

            if (File.Exists(file))
            {
                string cipherText;
                using (var ms = new MemoryStream(File.ReadAllBytes(file)))
                {
                    // The binder throws on any type it is asked to bind, so a stream that names a
                    // type ends in a SerializationException.
                    var bf = new BinaryFormatter {Binder = new NoTypesBinder()};
                    cipherText = bf.Deserialize(ms).ToString();
                }

                var plainText = ProfileUnityAesUtil.DecryptStringFromStringAes(cipherText);

                var split = plainText.Split(new[] {"\r\n"}, StringSplitOptions.None);
                if (split.Length < 3)
                {
                    return false;
                }

                domain = split[0];
                username = split[1];
                password = split[2];

                _logManager.WriteDebug("found creds in file = " + file);

                return true;
            }

            _logManager.WriteDebug("could not find creds file = " + file);

            return false;
        }

        /// <summary>
        /// It is used only by ReadV2, and it allows no type to be resolved from the credential
        /// stream.
        /// </summary>
        private sealed class NoTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in credential file: " + typeName);
            }
        }
    }
}
