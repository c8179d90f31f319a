/*
 * Stores a domain, user name and password as one AES-encrypted string in a file and reads them
 * back in two formats. V1 writes the encrypted string as text, while V2 wraps it with
 * BinaryFormatter and writes the bytes. Both writers join the three values with line breaks before
 * encrypting, and both readers split the decrypted text on CRLF and take the first three parts.
 * The readers set every out value to null first. They return false when the file is missing, when
 * its existence check throws, or when fewer than three parts result.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Startup.Utility {
    internal class ServiceCredentialFileManager : IServiceCredentialFileManager {
        private readonly ILogManager _logManager;
        private readonly ICloudFileSystem _fileSystem;

        public ServiceCredentialFileManager(ILogManager logManager, ICloudFileSystem fileSystem) {
            _logManager = logManager;
            _fileSystem = fileSystem;
        }

        public void WriteV1(string file, string domain, string username, string password) {
            var fileContentPlain = new StringBuilder();
            fileContentPlain.AppendLine(domain);
            fileContentPlain.AppendLine(username);
            // The password gets no trailing line break, so the text has exactly two separators.
            // None of the values may itself contain CRLF, because the reader splits on it.
            fileContentPlain.Append(password);

            var fileContentEncrypted = ProfileUnityAesUtil.EncryptStringToStringAes(fileContentPlain.ToString());
            
            _fileSystem.File.WriteAllText(file, fileContentEncrypted);
        }

        public bool ReadV1(string file, out string domain, out string username, out string password) {
            domain = null;
            username = null;
            password = null;

            if (TryFileExists(file)) {
                var fileEncrypted = _fileSystem.File.ReadAllText(file);
                var fileContentPlain = ProfileUnityAesUtil.DecryptStringFromStringAes(fileEncrypted);
                // StringSplitOptions.None keeps empty parts, so an empty domain still yields three
                // parts. For example, "CORP\r\nuser\r\npw" gives ["CORP", "user", "pw"].
                var fileContentLines = fileContentPlain.Split(new[] {"\r\n"}, System.StringSplitOptions.None);

                // total lines should be 3 or else there is a problem
                if (fileContentLines.Length < 3) {
                    return false;
                }

                // Any parts after the third are ignored.
                domain = fileContentLines[0];
                username = fileContentLines[1];
                password = fileContentLines[2];

                // Only the file path is logged, never the values read.
                _logManager.WriteDebug("found creds in file = "+file);
                return true;
            }

            _logManager.WriteDebug("could not find creds file = "+file);
            return false;
        }

        /// <summary>
        /// Same three-line plaintext as WriteV1, but the encrypted string is stored as a
        /// BinaryFormatter stream instead of text, so V1 and V2 files cannot be read by each
        /// other's reader.
        /// </summary>
        public void WriteV2(string file, string domain, string username, string password) {
            var fileContentPlain = new StringBuilder();
            fileContentPlain.AppendLine(domain);
            fileContentPlain.AppendLine(username);
            fileContentPlain.Append(password);

            var fileContentEncrypted = ProfileUnityAesUtil.EncryptStringToStringAes(fileContentPlain.ToString());
            byte[] fileContentEncryptedSerialized;

            using (var ms = new MemoryStream()) {
                // serialize it for storage
                new BinaryFormatter().Serialize(ms, fileContentEncrypted);
                fileContentEncryptedSerialized = ms.ToArray();
            }

            _fileSystem.File.WriteAllBytes(file, fileContentEncryptedSerialized);
        }

        public bool ReadV2(string file, out string domain, out string username, out string password) {
            domain = null;
            username = null;
            password = null;
            
            // Only the existence check is guarded; errors from reading, deserializing or
            // decrypting are not caught here and reach the caller.
            if (TryFileExists(file)) {
                string fileContentEncryptedDeserialized;
                
                // get a serialized byte stream, de-serialize it and cast result into string
                using (var ms = new MemoryStream(_fileSystem.File.ReadAllBytes(file))) {
                    // de-serialize the byte stream content into an object and cast it into a string
                    var formatter = new BinaryFormatter { Binder = new StringOnlyBinder() };
                    // A binder that throws stops deserialization for any type the formatter asks
                    // it to resolve.
                    fileContentEncryptedDeserialized = formatter.Deserialize(ms).ToString();
                }
                
                var fileContentPlain = ProfileUnityAesUtil.DecryptStringFromStringAes(fileContentEncryptedDeserialized);
                var fileContentLines = fileContentPlain.Split(new[] {"\r\n"}, System.StringSplitOptions.None);

                // total lines should be 3 or else there is a problem
                if (fileContentLines.Length < 3) {
                    return false;
                }

                domain = fileContentLines[0];
                username = fileContentLines[1];
                password = fileContentLines[2];

                _logManager.WriteDebug("found creds in file = " + file);
                return true;
            }

            _logManager.WriteDebug("could not find creds file = " + file);
            return false;            
        }

        /// <summary>
        /// Turns any exception from the existence check into false with logged warnings, so an
        /// inaccessible path is treated like a missing file.
        /// </summary>
        private bool TryFileExists(string file) {
            try {
                return _fileSystem.File.Exists(file);
            }
            catch (System.Exception ex) {
                _logManager.WriteWarning("problem checking existence of file "+file);
                _logManager.WriteWarning(ex);
                return false;
            }
        }

        // the credential file holds a single serialized string; no other type may be materialized
        private sealed class StringOnlyBinder : SerializationBinder {
            /// <summary>
            /// Every call throws, so no type name in the stream is ever bound.
            /// </summary>
            public override System.Type BindToType(string assemblyName, string typeName) {
                throw new SerializationException("unexpected type in credential file: " + typeName);
            }
        }
    }
}
