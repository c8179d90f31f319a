namespace BrisaTec.ProfileUnity.Client.Diagnostic.Winsat
{
    /// <summary>
    /// Runs the Windows System Assessment Tool (winsat.exe); each call returns its exit code.
    /// </summary>
    public interface IWinsatRunner
    {
        int WinsatDiskDrive(string driveLetterWithoutColon, out string standardOutput, out string standardError);

        int WinsatCpuCompression(out string standardOutput, out string standardError);

        int WinsatCpuEncryption(out string standardOutput, out string standardError);
    }
}
