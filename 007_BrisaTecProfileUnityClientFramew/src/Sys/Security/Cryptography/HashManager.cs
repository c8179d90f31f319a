using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Xml;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography
{
    /// <summary>
    /// Hashes strings, files and folders with the FIPS-aware algorithm (MD5, or SHA256 under FIPS);
    /// every hash is given as lowercase hex.
    /// </summary>
    public class HashManager : IHashManager
    {
        private readonly IFipsCompliantHashAlgorithmProvider _hashAlgorithmProvider;

        public HashManager(IFipsCompliantHashAlgorithmProvider hashAlgorithmProvider)
        {
            _hashAlgorithmProvider = hashAlgorithmProvider;
        }

        public static string ToString(byte[] hash)
        {
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }

        public string HashString(string input)
        {
            using (var hashAlgorithm = _hashAlgorithmProvider.CreateInstance())
                return ToString(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input)));
        }

        public string HashFile(string fileNameAndPath)
        {
            using (var stream = File.OpenRead(fileNameAndPath))
                return HashFile(stream);
        }

        public string HashFile(Stream inputFileStream)
        {
            using (var hashAlgorithm = _hashAlgorithmProvider.CreateInstance())
                return ToString(hashAlgorithm.ComputeHash(inputFileStream));
        }

        /// <summary>One hash over the files' contents, in the order given.</summary>
        public string HashFiles(List<string> files)
        {
            using (var hashAlgorithm = _hashAlgorithmProvider.CreateInstance())
            {
                foreach (var file in files)
                {
                    var bytes = File.ReadAllBytes(file);
                    hashAlgorithm.TransformBlock(bytes, 0, bytes.Length, null, 0);
                }
                hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
                return ToString(hashAlgorithm.Hash);
            }
        }

        /// <summary>
        /// As HashFiles, but a file that can't be read is taken out of the list and reported
        /// under its error message instead of failing the whole hash.
        /// </summary>
        public string HashFilesAndRemoveFilesWithErrors(List<string> files, out Dictionary<string, List<string>> removedFiles)
        {
            removedFiles = new Dictionary<string, List<string>>();
            using (var hashAlgorithm = _hashAlgorithmProvider.CreateInstance())
            {
                foreach (var file in files.ToList())
                {
                    byte[] bytes;
                    try
                    {
                        bytes = File.ReadAllBytes(file);
                    }
                    catch (Exception ex)
                    {
                        files.Remove(file);
                        if (!removedFiles.ContainsKey(ex.Message))
                            removedFiles[ex.Message] = new List<string>();
                        removedFiles[ex.Message].Add(file);
                        continue;
                    }
                    hashAlgorithm.TransformBlock(bytes, 0, bytes.Length, null, 0);
                }
                hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
                return ToString(hashAlgorithm.Hash);
            }
        }

        /// <summary>
        /// Hashes every file below path; the folder hash covers each file's relative path and
        /// content hash, so a rename changes it too. Null when the folder doesn't exist.
        /// </summary>
        public HashDirectoryData HashDirectory(string path)
        {
            if (!Directory.Exists(path))
                return null;
            var root = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var data = new HashDirectoryData { Path = path };
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories).Select(Path.GetFullPath).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                data.Files.Add(new HashFileData { RelativePath = file.Substring(root.Length), Hash = HashFile(file) });
            data.Hash = HashString(string.Join("\n", data.Files.Select(f => f.RelativePath.ToLowerInvariant() + "|" + f.Hash)));
            return data;
        }

        public void Write(HashDirectoryData hashDirectoryData, string hashFileNameAndPath)
        {
            XmlSerialization.Save(hashDirectoryData, hashFileNameAndPath);
        }

        public HashDirectoryData Read(string hashFileNameAndPath)
        {
            return XmlSerialization.Get<HashDirectoryData>(hashFileNameAndPath);
        }
    }
}
