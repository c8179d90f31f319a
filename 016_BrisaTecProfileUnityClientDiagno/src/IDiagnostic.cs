namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// A runnable diagnostic; each implementation decides what args holds.
    /// </summary>
    public interface IDiagnostic
    {
        void Run(string[] args);
    }
}
