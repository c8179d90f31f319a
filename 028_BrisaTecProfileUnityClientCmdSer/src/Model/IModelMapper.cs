/*
 * Declares conversions in both directions between the common CommandLineJob type and this
 * namespace's own CommandLineJob, which takes precedence here over the imported one, for single
 * items and for sequences returned as lists.
 */
using Mapster;
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.CmdService.Model
{
    interface IModelMapper
    {
        List<CommandLineJob> Map(IEnumerable<BrisaTec.ProfileUnity.Client.Common.CmdService.CommandLineJob> from);
        List<BrisaTec.ProfileUnity.Client.Common.CmdService.CommandLineJob> Map(IEnumerable<CommandLineJob> from);
        CommandLineJob Map(BrisaTec.ProfileUnity.Client.Common.CmdService.CommandLineJob from);
        BrisaTec.ProfileUnity.Client.Common.CmdService.CommandLineJob Map(CommandLineJob from);
        /// <summary>
        /// These void overloads copy values onto a target the caller already holds instead of
        /// creating a new object.
        /// </summary>
        void Map(BrisaTec.ProfileUnity.Client.Common.CmdService.CommandLineJob from, CommandLineJob to);
        void Map(CommandLineJob from, BrisaTec.ProfileUnity.Client.Common.CmdService.CommandLineJob to);
    }
}
