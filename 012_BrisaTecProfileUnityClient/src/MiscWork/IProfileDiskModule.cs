namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    /// <summary>
    /// This interface is the base for profile disk modules.  Profile disks will grab the
    /// subclasses and run whatever the module does. (i.e. remove all non-pinned shortcuts)
    /// </summary>
    internal interface IProfileDiskModule
    {
        /// <summary>
        /// This is how ProfileDisk accesses the Run method.  This method is where the
        /// requested work happens.
        /// </summary>
        void Run();
    }
}
