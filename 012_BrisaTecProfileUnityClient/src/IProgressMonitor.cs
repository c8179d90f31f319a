/*
 * Declares the calls a progress display receives: a setup with a message and count, message
 * updates, and progress steps.
 */
namespace BrisaTec.ProfileUnity.Client
{
    interface IProgressMonitor
    {
        void InitializeDisplay(string message, int count);
        void UpdateDisplay(string message);
        void UpdateProgress();
    }
}
