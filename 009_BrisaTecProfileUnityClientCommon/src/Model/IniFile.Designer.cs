namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    #region Model

    #region IniFile

    public class IniFile
    {
        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual IniFileActionType Action { get; set; }

        public virtual string Filespec { get; set; }

        public virtual string Section { get; set; }

        public virtual string Value { get; set; }

        public virtual string Data { get; set; }

        #endregion
    }

    #endregion

    #endregion
}
