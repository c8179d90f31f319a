/*
 * Init kinds the shim handles; Unknown is the default zero value.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.ShimInit {
public enum ShimInitType {
  Unknown,
  CtxInit,
  UserInit,
  RdpInit
}
}
