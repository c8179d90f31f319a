namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Shell
{
    /// <remarks>
    /// https://ss64.com/nt/syntax-redirection.html
    /// </remarks>
    public enum CommandChainOperator
    {
        /// <remarks>
        /// Used for some type of initial default that will effectively be ignored
        /// </remarks>
        Unassigned,

        /// <remarks>
        /// https://ss64.com/nt/syntax-chaining.html
        /// </remarks>
        LogicalAnd,

        /// <remarks>
        /// ORed with <see cref="ConditionalOr"/> to form <see cref="Command.Xor"/>
        /// </remarks>
        ConditionalAnd,

        /// <remarks>
        /// ORed with <see cref="ConditionalAnd"/> to form <see cref="Command.Xor"/>
        /// </remarks>
        ConditionalOr
    }
}
