/*
 * Adds four settable flags and a MessageLevel to Ninject's IInterceptor, which implementations can
 * read when intercepting calls.
 */
using Ninject.Extensions.Interception;

namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
    public interface ILogInterceptor : IInterceptor
    {
        bool Timed { get; set; }
        bool Args { get; set; }
        bool EatException { get; set; }
        bool EntryOnly { get; set; }
        MessageLevel Level { get; set; }
    }
}
