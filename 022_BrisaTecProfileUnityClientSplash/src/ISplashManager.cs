using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Ninject;
using System.Windows.Forms;

namespace BrisaTec.ProfileUnity.Client.Splash
{
    /// <summary>
    /// Interface ISplashManager
    /// </summary>
    public interface ISplashManager
    {
        /// <summary>
        /// Runs this instance.
        /// </summary>
        void Run();
    }
}
