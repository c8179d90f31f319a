/*
 * Per-call interception state: a fresh, unstarted stopwatch and a flag for exceptions not eaten.
 */
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
    public class LogInterceptorState
    {
        public Stopwatch Stopwatch { get; set; } = new Stopwatch();

        public bool NonEatenExceptionRaised { get; set; }
    }
}
