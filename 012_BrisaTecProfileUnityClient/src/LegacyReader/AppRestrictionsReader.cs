/*
 * Maps each record of the scriptstart_apprestriction section to an ApplicationRestriction, and
 * AddToConfig replaces the configuration's ApplicationRestrictions with the list it is given. Four
 * columns are always read, and a fifth and sixth only when the record has them.
 */
using System;
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    class AppRestrictionsReader : ModuleReaderSimpleBase<ApplicationRestriction>
    {
        public AppRestrictionsReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_apprestriction", 4, configFileLines, configuration)
        {

        }

        protected override ApplicationRestriction ArrayToObject(string[] array)
        {
            ApplicationRestriction appRestriction = new ApplicationRestriction();

            var i = -1;
            appRestriction.Filter = GetFilter(array[++i]);
            appRestriction.Action = GetEnum<PrivilegeElevationActionType>(array[++i]);
            appRestriction.Match = GetEnum<PrivilegeElevationMatchType>(array[++i]);
            appRestriction.Value = array[++i];
            // The && short-circuits, so i advances only when a fifth column exists; a four-column
            // record gives HideApplication false and, on the next line, a null
            // ProgramsAndFeaturesName.
            appRestriction.HideApplication = (array.Length > 4) && GetBool(array[++i]);
            appRestriction.ProgramsAndFeaturesName = ((array.Length > 5)) ? array[++i] : null;

            return appRestriction;
        }

        protected override void AddToConfig(List<ApplicationRestriction> items)
        {
            Configuration.ApplicationRestrictions = items;
        }
    }
}
