namespace BrisaTec.ProfileUnity.Client.Diagnostic.Kix
{
    public interface IKixFilterCondition
    {
        /// <summary>
        /// Turns one filter condition string into its resulting text.
        /// </summary>
        string Get(string filterCondition);
    }
}
