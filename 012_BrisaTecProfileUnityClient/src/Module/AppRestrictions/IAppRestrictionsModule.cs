/*
 * Maps the XML text values whitelist and blacklist onto enum members so XmlSerializer reads and
 * writes those words instead of the member names, and declares logon and logoff over application
 * restriction lists.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Module.AppRestrictions
{
    public enum AppRestrictionKindXml
    {
        [XmlEnum("whitelist")]
        WhiteList,
        [XmlEnum("blacklist")]
        BlackList,
    }

    internal interface IAppRestrictionsModule
    {
        void Logon(IList<ApplicationRestriction> appRestrictions);
        void Logoff(IList<ApplicationRestriction> appRestrictions);
    }
}
