/*
 * Keeps only the given paths that name existing files, wrapping each in an FsCheck with DoesExist
 * true; missing paths are dropped, not reported as false.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrivoTra
{
    public class FsCheck
    {
        public bool DoesExist { get; set; }
        public string FilePath { get; set; }

        public static IEnumerable<FsCheck> Exists(params string[] paths)
        {
            return paths.Where(File.Exists)
                .Select(f => new FsCheck { DoesExist = true, FilePath = f });
        }
    }
}
