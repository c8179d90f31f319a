namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// Shape of the server's JSON reply. YourIP holds the totals for this caller's address and
    /// Global holds them for all addresses.
    /// </summary>
    public class CompactVhdStatsResponse
    {
        public string ErrorMsg { get; set; }
        public CompactVhdStatsSummary YourIP { get; set; }
        public CompactVhdStatsSummary Global { get; set; }
    }

    public class CompactVhdStatsSummary
    {
        public int NumRuns { get; set; }
        public int NumDisksCompacted { get; set; }
        public long TotalSizeBeforeCompaction { get; set; }
        public long TotalSpaceSaved { get; set; }
    }
}
