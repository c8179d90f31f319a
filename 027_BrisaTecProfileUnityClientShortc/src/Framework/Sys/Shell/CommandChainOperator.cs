/*
 * Names how chained commands combine. Unassigned is zero, the default value.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Shell
{
    public enum CommandChainOperator
    {
        Unassigned = 0,
        LogicalAnd = 1,
        ConditionalAnd = 2,
        ConditionalOr = 3
    }
}
