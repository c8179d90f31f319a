namespace BrisaTec.ProfileUnity.Client.Diagnostic.Model
{
    /// <summary>
    /// Status of an AnalysisResult (which nothing creates).
    /// </summary>
    internal enum AnalysisResultStatus
    {
    }
}
