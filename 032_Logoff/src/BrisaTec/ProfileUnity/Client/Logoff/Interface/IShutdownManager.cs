namespace BrisaTec.ProfileUnity.Client.Logoff.Interface
{
    /// <summary>
    /// Interface IShutdownManager
    /// </summary>
    internal interface IShutdownManager
    {
        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <param name="restart">if set to <c>true</c> [restart].</param>
        void Run(bool restart);
    }
}
