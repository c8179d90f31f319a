/*
 * Declares a disposable job with a single Run entry point for app stream prewarming.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    interface IAppStreamPrewarm : IDisposable
    {
        void Run();
    }
}
