/*
 * Declares write, existence check and delete for a token, all without parameters.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Printer
{
    internal interface IPrinterRefreshTokenManager
    {
        void Write();
        bool Exists();
        void Delete();
    }
}
