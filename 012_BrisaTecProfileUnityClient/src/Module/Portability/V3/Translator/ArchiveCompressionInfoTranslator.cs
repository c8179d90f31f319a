/*
 * Works out how a configuration's portability archives are compressed: the compression level, the
 * archive format and the matching file extension. It also lists the sibling file names that differ
 * only in archive extension. Translate first reads the level from the portability settings.
 * GetArchiveFormat then picks the format from the configuration's CompressionType, and a
 * PortabilityCompression setting other than Unassigned replaces that choice. Extreme, from either
 * source, forces the Ultra level. The extension comes from the final format, and unexpected enum
 * values throw.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Translator
{
    internal class ArchiveCompressionInfoTranslator : IArchiveCompressionInfoTranslator
    {
        #region Fields

        private readonly IPortabilitySettings _settingsManager;

        #endregion Fields

        #region Translate

        public ArchiveCompressionInfoTranslator(IPortabilitySettings settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public void Translate(Configuration configuration,
            out CompressionLevel compressionLevel, out ArchiveFormat archiveFormat, out String fileExtention)
        {
            // The level must be read first because GetArchiveFormat takes it by ref and may
            // overwrite it with Ultra.
            compressionLevel = GetCompressionLevel();

            GetArchiveFormat(configuration, ref compressionLevel, out archiveFormat);

            fileExtention = GetFileExtention(archiveFormat);
        }

        public List<String> AlternativeFiles(String file)
        {
            // Compound extensions are tried before the plain ones. For example, "a.reg.7z" yields
            // "a.lbr.lou", "a.lbr.7z" and "a.reg.lou", not just "a.reg.lou".
            var possibleExtentions = new List<String>()
            {
                ".lbr.lou", ".lbr.7z", ".reg.lou", ".reg.7z"
            };

            var output = this.AlternativeFiles(file, possibleExtentions);

            // An empty result means no compound extension matched, so the plain ".lou"/".7z" pair
            // is tried next.
            if (output.Count > 0) return output;

            possibleExtentions = new List<String>()
            {
                ".lou", ".7z"
            };

            output = this.AlternativeFiles(file, possibleExtentions);

            return output;
        }

        /// <summary>
        /// The first extension the file ends with wins, and the match is case-sensitive. The result
        /// holds the same stem with every other extension from the list, so it never includes the
        /// input name itself.
        /// </summary>
        private List<String> AlternativeFiles(String file, List<String> possibleExtentions)
        {
            foreach (var possibleExtention in possibleExtentions)
            {
                if (file.EndsWith(possibleExtention))
                {
                    var otherExtentions = new List<String>(possibleExtentions);
                    otherExtentions.RemoveAll(x => x == possibleExtention);

                    // Strips exactly the matched extension. For "x.lou" this leaves "x", which
                    // becomes "x.7z" in the plain-list pass.
                    var fileMinusExtention = file.Substring(0, file.Length - possibleExtention.Length);

                    var output = otherExtentions.Select(extention1 => fileMinusExtention + extention1).ToList();

                    return output;
                }
            }

            // Returns an empty list rather than null when nothing matched, so callers can test
            // Count.
            return new List<String>();
        }

        /// <summary>
        ///     Should be only time/location compression settings are read
        /// </summary>
        private CompressionLevel GetCompressionLevel()
        {
            // A setting of None counts as unset here, so Normal is used. A configured None
            // therefore can never reach the archiver through this path.
            var compressionLevel = CompressionLevel.Normal;

            if (this._settingsManager.PortabilityCompressionLevel != CompressionLevel.None)
            {
                compressionLevel = this._settingsManager.PortabilityCompressionLevel;
            }

            return compressionLevel;
        }

        private void GetArchiveFormat(Configuration configuration,
            ref CompressionLevel compressionLevel, out ArchiveFormat archiveFormat)
        {
            switch (configuration.CompressionType)
            {
                case CompressionType.Standard:
                    archiveFormat = ArchiveFormat.SevenZip;
                    break;

                case CompressionType.Premium:
                    archiveFormat = ArchiveFormat.Lou;
                    break;

                case CompressionType.Extreme:
                    archiveFormat = ArchiveFormat.SevenZip;
                    compressionLevel = CompressionLevel.Ultra;
                    break;

                default:
                    // Any CompressionType outside the three handled values, including new enum
                    // members, stops the translation with an exception.
                    throw new Exception($"unexpected CompressionType {configuration.CompressionType}");
            }

            // A PortabilityCompression setting other than Unassigned replaces the format chosen
            // from the configuration. Standard or Premium keep whatever level came in, while
            // Extreme raises it to Ultra.
            if (this._settingsManager.PortabilityCompression != PortabilityCompression.Unassigned)
            {
                switch (_settingsManager.PortabilityCompression)
                {
                    case PortabilityCompression.Standard:
                        archiveFormat = ArchiveFormat.SevenZip;
                        break;

                    case PortabilityCompression.Premium:
                        archiveFormat = ArchiveFormat.Lou;
                        break;

                    case PortabilityCompression.Extreme:
                        archiveFormat = ArchiveFormat.SevenZip;
                        compressionLevel = CompressionLevel.Ultra;
                        break;

                    default:
                        throw new Exception($"unexpected PortabilityCompression {_settingsManager.PortabilityCompression}");
                }
            }
        }

        private String GetFileExtention(ArchiveFormat archiveFormat)
        {
            // The extension follows only the final format. A Lou archive at Ultra level still gets
            // ".lou".
            switch (archiveFormat)
            {
                case ArchiveFormat.Lou:
                    return ".lou";

                case ArchiveFormat.SevenZip:

                    return ".7z";

                case ArchiveFormat.Zip:

                    return ".zip";

                case ArchiveFormat.Tar:

                    return ".tar";

                default:
                    throw new Exception($"unexpected archiveFormat {archiveFormat}");
            }
        }

        #endregion Translate
    }
}
