/*
 * Converts command-line job records between this service's model type and the type in the
 * Common.CmdService namespace. It converts in both directions, either one record at a time or as a
 * sequence. A single static Mapster configuration is built and compiled once in the static
 * constructor. All instances share it, and each Map overload passes it to Adapt. The list
 * overloads call the single-item overloads through Select, so a null element in the input comes
 * out as a null element in the list.
 */
using Mapster;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.CmdService.Model
{
    internal class ModelMapper : IModelMapper
    {
        private static readonly TypeAdapterConfig Config;

        static ModelMapper()
        {
            Config = new TypeAdapterConfig();
            // Every field is listed explicitly in both directions; fields not listed (ProcessName,
            // JobType and the disk paths) are copied by Mapster's same-name convention.
            Config.NewConfig<CommandLineJob, Common.CmdService.CommandLineJob>()
                .Map(d => d.UserName, s => s.UserName)
                .Map(d => d.DomainName, s => s.DomainName)
                .Map(d => d.Sid, s => s.Sid)
                .Map(d => d.EventType, s => s.EventType)
                .Map(d => d.IntervalInSeconds, s => s.IntervalInSeconds)
                .Map(d => d.DelayInSeconds, s => s.DelayInSeconds)
                .Map(d => d.CommandLineExe, s => s.CommandLineExe)
                .Map(d => d.CommandLineArgs, s => s.CommandLineArgs)
                .Map(d => d.SourceFile, s => s.SourceFile);
            Config.NewConfig<Common.CmdService.CommandLineJob, CommandLineJob>()
                .Map(d => d.UserName, s => s.UserName)
                .Map(d => d.DomainName, s => s.DomainName)
                .Map(d => d.Sid, s => s.Sid)
                .Map(d => d.EventType, s => s.EventType)
                .Map(d => d.IntervalInSeconds, s => s.IntervalInSeconds)
                .Map(d => d.DelayInSeconds, s => s.DelayInSeconds)
                .Map(d => d.CommandLineExe, s => s.CommandLineExe)
                .Map(d => d.CommandLineArgs, s => s.CommandLineArgs)
                .Map(d => d.SourceFile, s => s.SourceFile);

            // Compile builds the mapping functions up front, so a bad mapping fails here during
            // type initialisation rather than on the first Adapt call.
            Config.Compile();
        }

        public List<CommandLineJob> Map(IEnumerable<Common.CmdService.CommandLineJob> from)
        {
            // A null sequence gives null, not an empty list. The list is filled immediately, not
            // deferred.
            return from == null ? null : new List<CommandLineJob>(from.Select(Map));
        }

        public List<Common.CmdService.CommandLineJob> Map(IEnumerable<CommandLineJob> from)
        {
            return from == null ? null : new List<Common.CmdService.CommandLineJob>(from.Select(Map));
        }

        public CommandLineJob Map(Common.CmdService.CommandLineJob from)
        {
            return from == null ? null : from.Adapt<Common.CmdService.CommandLineJob, CommandLineJob>(Config);
        }

        public Common.CmdService.CommandLineJob Map(CommandLineJob from)
        {
            return from == null ? null : from.Adapt<CommandLineJob, Common.CmdService.CommandLineJob>(Config);
        }

        public void Map(Common.CmdService.CommandLineJob from, CommandLineJob to)
        {
            if (from == null) return;
            // Fills the existing target object in place. A null source leaves the target
            // untouched.
            from.Adapt(to, Config);
        }

        public void Map(CommandLineJob from, Common.CmdService.CommandLineJob to)
        {
            if (from == null) return;
            from.Adapt(to, Config);
        }
    }
}
