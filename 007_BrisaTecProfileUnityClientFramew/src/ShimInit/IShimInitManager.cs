/*
 * Contract for the logon shim: a single Run call, marked with the Log attribute, that starts init
 * and client programs and returns an integer result.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.ShimInit {
public interface IShimInitManager {
  [Log]
  int Run(ShimInitType shimInitType, string optionalFileNameAndPathForCustomInit, string optionalArgsForCustomInit, bool runClientExeFirst, int delayBeforeRunningClientExeInMs, bool machineLevel, bool elevated, bool logon);
}
}
