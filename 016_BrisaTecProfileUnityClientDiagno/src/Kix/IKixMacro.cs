namespace BrisaTec.ProfileUnity.Client.Diagnostic.Kix
{
    public interface IKixMacro
    {
        /// <summary>
        /// Turns one macro string into its resulting text.
        /// </summary>
        string Get(string macro);
    }
}
