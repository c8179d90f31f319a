/*
 * Holds one script entry as data: when it runs, its script type, the File path and an in-process
 * flag, all unset by the empty constructor.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class UserDefinedScript
    {
        #region Ctors

        public UserDefinedScript() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual UserDefinedScriptExecuteDuringType During { get; set; }

        public virtual UserDefinedScriptType Type { get; set; }

        public virtual string File { get; set; }

        public virtual bool RunInProcess { get; set; }

        #endregion
    }
}
