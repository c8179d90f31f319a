using System.Linq;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// One disk's paths, measurements and outcome. A totals row is built by passing each of these
    /// to Accumulate.
    /// </summary>
    public class CompactableFileInfo
    {
        public string LogPrefix { get; set; }
        public string OrigVHDFile { get; set; }
        public string WorkSubDir { get; set; }
        public string WorkVHDFile { get; set; }
        public string DestVHDFile { get; set; }

        public string ErrorDesc { get; set; }
        /// <summary>
        /// Any non-blank ErrorDesc counts as failed, including the "Skipping" and "Abandoned"
        /// reasons.
        /// </summary>
        public bool Failed => !string.IsNullOrWhiteSpace(ErrorDesc);

        public System.DateTime LastCompacted { get; set; }

        public long SizeInVHD { get; set; }
        public long FreeInVHD { get; set; }
        public long UsedInVHD => SizeInVHD - FreeInVHD;
        public long FreeSpaceNeededOnWorkDrive { get; set; }

        public long SizeOfVHD_Before { get; set; }
        public long SizeOfVHD_After { get; set; }
        public double ElapsedSecs { get; set; }

        public static string Headings
        {
            get
            {
                return "Prfx   Nominal  OrigSize   NewSize   Savings  MM:SS  File Name (all sizes in MB)";
            }
        }
        public static string HeadSeps
        {
            get
            {
                return "----  --------  --------   -------   -------  -----  ---------------------------";
            }
        }
        public string FormatForReport()
        {
            // Sizes are in bytes and the report shows whole MB. For example, 3,221,225,472 bytes
            // prints as "3,072".
            const double MB = 1024 * 1024;

            var sNominal = (SizeInVHD / MB).ToString("#,0");
            var sOrigSize = (SizeOfVHD_Before / MB).ToString("#,0");
            var sNewSize = (SizeOfVHD_After / MB).ToString("#,0");
            var sSavings = ((SizeOfVHD_Before - SizeOfVHD_After) / MB).ToString("#,0");
            var minutes = System.Math.Truncate(ElapsedSecs / 60);
            var secs = ElapsedSecs % 60;
            // For example, 125.4 seconds gives minutes 2 and secs 5.4, which prints as "2:05".
            var sElapsed = $"{minutes}:{secs:00}";
            var line = $"{LogPrefix,4} {sNominal,9} {sOrigSize,9} {sNewSize,9} {sSavings,9}{sElapsed,7}  {OrigVHDFile}";
            if (!string.IsNullOrWhiteSpace(ErrorDesc))
            {
                // A failed row shows the first 46 characters of the error instead of the numbers.
                // It is padded so the file name column stays aligned.
                line = $"{LogPrefix,4} {string.Join("", ErrorDesc.Take(46)),-46}  {OrigVHDFile}";
            }
            return line;
        }

        /// <summary>
        /// Adds sizes and time into this running total. LogPrefix, the paths and ErrorDesc are left
        /// unchanged.
        /// </summary>
        internal void Accumulate(CompactableFileInfo res)
        {
            this.SizeInVHD += res.SizeInVHD;
            this.FreeInVHD += res.FreeInVHD;
            this.SizeOfVHD_Before += res.SizeOfVHD_Before;
            this.SizeOfVHD_After += res.SizeOfVHD_After;
            this.ElapsedSecs += res.ElapsedSecs;
        }
    }
}
