namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// This is the contract that represents the command. 
    /// </summary>
    internal interface ICompactOneFile
    {
        #region Internal Methods

        /// <summary>
        /// Handles the single file described by cd. NinjectSetup binds it to CompactOneFile.
        /// </summary>
        void CompactionDriver(CompactableFileInfo cd);

        #endregion Internal Methods
    }
}
