/*
 * Contract for mapping a path to secondary paths. It also finds accessible files or folders, runs
 * retry helpers with callbacks, adds extra paths passed as one string, and resets a cache.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common
{
    public interface ISecondaryPath
    {
        List<string> Get(string path);

        List<List<string>> Get(List<string> paths);

        string Get(string path, int secondaryIndex);

        string GetAccessibleFile(string file, string name = null);

        string GetAccessibleFolder(string folder, string name = null);

        void Retry(string path, Action<string> action);

        void Retry(string path, Action action, Action<string> changePathTo);

        void AddExtraPaths(string paths);

        void ClearCache();
    }
}
