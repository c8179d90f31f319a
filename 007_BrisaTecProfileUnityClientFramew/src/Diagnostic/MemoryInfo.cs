namespace BrisaTec.ProfileUnity.Client.Framework.Diagnostic
{
    /// <summary>Memory figures in bytes, as Windows' resource monitor groups them.</summary>
    public class MemoryInfo
    {
        public double Installed { get; set; }
        public double Total { get; set; }
        public double HardwareReserved { get; set; }
        public double InUseBytes { get; set; }
        public double ModifiedBytes { get; set; }
        public double StandbyBytes { get; set; }
        public double FreeBytes { get; set; }
        public double AvailableBytes { get; set; }
        public double Cached { get; set; }
    }
}
