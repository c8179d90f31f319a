using System;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Diagnostics
{
    public static class StopwatchTimer
    {
        /// <summary>Runs the action and returns how long it took.</summary>
        public static TimeSpan TimeIt(Action action)
        {
            var stopwatch = Stopwatch.StartNew();
            action();
            stopwatch.Stop();
            return stopwatch.Elapsed;
        }
    }
}
