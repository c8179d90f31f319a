namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    /// <summary>
    /// The flag is stored for PostDeployWork. With false, the container service is neither
    /// installed nor started.
    /// </summary>
    internal interface IFlexAppManager
    {
        /// <summary>
        /// will deploy FlexApp and install and start the container service (depending on OS and IsDotNet452IsInstalled)
        /// </summary>
        bool Deploy(bool isDotNet452IsInstalled);

        void ReverseDeploy();
    }
}
