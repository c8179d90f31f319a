namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// This is the contract that represents the command. 
    /// </summary>
    public interface ICompactVHDs
    {
        #region Public Methods

        /// <summary>
        /// Runs the whole command. NinjectSetup binds it to CompactVHDs.
        /// </summary>
        void Run();

        #endregion Public Methods
    }
}
