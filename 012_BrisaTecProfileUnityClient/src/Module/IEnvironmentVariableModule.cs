/*
 * Declares logon over environment variable rules together with the ini, an argument-free
 * post-logon step, and expansion of environment variables throughout a whole Configuration using a
 * supplied log manager.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IEnvironmentVariableModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.EnvironmentVariable> environmentVariables, string ini);
        void PostLogon();
        void ExpandConfigEnvVars(Configuration configuration, ILogManager logManager);
    }
}
