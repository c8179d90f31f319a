using System;
using System.Diagnostics;
using System.Linq;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Timed transfer runs behind ICloudFile's Bench* and Tune* calls. Sizes are in MB, lists are
    /// comma-separated; each timing goes to the log, and the test file is deleted afterwards.
    /// </summary>
    internal static class Bench
    {
        public static void Upload(ICloudFile file, ILog log, string path, int runs, string sizes)
        {
            foreach (int sizeMb in Numbers(sizes))
            {
                // Data is called inside the timed action, so filling a new random buffer is timed
                // along with each upload.
                Time(log, "upload", path, sizeMb, runs, () => file.WriteAllBytes(path, Data(sizeMb)));
            }
            file.Delete(path);
        }

        public static void Download(ICloudFile file, ILog log, string path, int runs, string sizes)
        {
            foreach (int sizeMb in Numbers(sizes))
            {
                // The file is written once per size before timing, so only the reads are measured.
                file.WriteAllBytes(path, Data(sizeMb));
                Time(log, "download", path, sizeMb, runs, () => file.ReadAllBytes(path));
            }
            file.Delete(path);
        }

        /// <summary>
        /// Runs the transfer once for each pair of concurrency and transfer size, after handing
        /// the pair to the store through tune.
        /// </summary>
        public static void Tune(ICloudFile file, ILog log, string path, int runs, int fileSize, string concurrencies, string transferSizes, bool upload, Action<int, int> tune)
        {
            // A download needs the file in place first; an upload writes it in every run.
            if (!upload)
            {
                file.WriteAllBytes(path, Data(fileSize));
            }
            foreach (int concurrency in Numbers(concurrencies))
            {
                foreach (int transferSizeMb in Numbers(transferSizes))
                {
                    // The pair is applied before the log line and the timed runs, so every run of
                    // this pair uses it.
                    tune(concurrency, transferSizeMb);
                    log?.Debug($"concurrency {concurrency}, transfer size {transferSizeMb} MB");
                    Time(log, upload ? "upload" : "download", path, fileSize, runs, () =>
                    {
                        if (upload)
                        {
                            // As in Upload, building the random data is part of each timed run.
                            file.WriteAllBytes(path, Data(fileSize));
                        }
                        else
                        {
                            file.ReadAllBytes(path);
                        }
                    });
                }
            }
            file.Delete(path);
        }

        private static void Time(ILog log, string what, string path, int sizeMb, int runs, Action action)
        {
            for (int run = 1; run <= runs; run++)
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                action();
                stopwatch.Stop();
                // The one-millisecond floor keeps the rate finite for a near-instant run.
                double seconds = Math.Max(stopwatch.Elapsed.TotalSeconds, 0.001);
                log?.Debug($"{what} {path} run {run}: {sizeMb} MB in {stopwatch.Elapsed} ({sizeMb / seconds:0.00} MB/s)");
            }
        }

        private static int[] Numbers(string list)
        {
            // Blank entries are dropped; an entry that is not a number throws FormatException.
            return list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x.Trim())).ToArray();
        }

        private static byte[] Data(int sizeMb)
        {
            // Sizes must stay below 2048 MB for the byte count to fit an int. Example: 8 gives
            // 8388608 bytes.
            byte[] data = new byte[sizeMb * 1024 * 1024];
            new Random().NextBytes(data);
            return data;
        }
    }
}
