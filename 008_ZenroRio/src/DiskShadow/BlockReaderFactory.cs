/*
 * Chooses a block reader for a shadow from its remote path. Paths not ending in .fa1 get a
 * VirtualDiskBlockReader. A .fa1 path is switched to FA1 mode, has its block dictionary loaded
 * from the sibling .exe, and gets a FaOneBlockReader.
 */
using System;
using System.Reflection;

namespace ZenroRio.DiskShadow
{
    public static class BlockReaderFactory
    {
        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void InitializeShadowBlockReader(IDiskShadow shadow)
        {
            if (!shadow.RemotePath.EndsWith(".fa1", StringComparison.OrdinalIgnoreCase))
            {
                shadow.BlockReader = new VirtualDiskBlockReader(shadow);
                return;
            }
            
            //This is an FA1 file
            Logger.Debug($"Detected FA1 mode for remote path: {shadow.RemotePath}.");
            shadow.FaOneMode = true;
            
            //Create the shadow for the matching .exe file
            var relatedExePath = shadow.RemotePath.Substring(0, shadow.RemotePath.Length - 4) + ".exe";
            // The sibling path swaps the four-character extension, so disk.fa1 becomes disk.exe.
            // It is created metadata-only and given its own reader and FaOneMode before the
            // BlockDictionary constructor reads it, because that constructor rejects shadows that
            // are not in FA1 mode.
            var relatedExeShadow = shadow.CreateFor(relatedExePath, true);
            relatedExeShadow.BlockReader = new VirtualDiskBlockReader(relatedExeShadow);
            relatedExeShadow.FaOneMode = true;

            //Create the block dictionary
            shadow.BlockDictionary = new BlockDictionary(relatedExeShadow);
            
            //Set block reader to FaOne
            shadow.BlockReader = new FaOneBlockReader(shadow);
        }
    }
}
