/*
 * Holds one named result with paired Kix and Net values and notes, plus an AnalysisResultStatus.
 */
namespace BrisaTec.ProfileUnity.Client.Diagnostic.Model
{
    internal class AnalysisResult
    {
        public string Name { get; set; }
        public string KixValue { get; set; }
        public string NetValue { get; set; }
        public AnalysisResultStatus Status { get; set; }
        public string KixNotes { get; set; }
        public string NetNotes { get; set; }
    }
}
