using System;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    /// <summary>
    /// Marshalled trust data for WinVerifyTrust on one file, without UI and without revocation
    /// checks. The file info is copied to unmanaged memory, freed when this object is collected.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class WINTRUST_DATA
    {
        /// <summary>
        /// Field order and types must match the native struct, because the class is marshalled with
        /// sequential layout.
        /// </summary>
        public UInt32 cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        public IntPtr pFile;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;

        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            // cbStruct tells WinVerifyTrust the struct size this caller uses.
            cbStruct = (uint) Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwUnionChoice = UnionChoice.File;
            // pFile points to an unmanaged copy, so changes to fileInfo after construction are not
            // seen.
            pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pFile, false);
            // Ignore keeps no state handle, so nothing has to be closed after the check.
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
        }

        ~WINTRUST_DATA()
        {
            if (pFile != IntPtr.Zero)
            {
                // DestroyStructure frees memory StructureToPtr allocated inside the copy before
                // the block itself is freed. Zeroing pFile prevents a second release.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
                pFile = IntPtr.Zero;
            }
        }
    }
}
