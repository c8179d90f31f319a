/*
 * Creates the staging folder if needed and then writes the archive's registry INI description
 * through the serializer, which ClassicArchiveRegistryIniRestore also uses to read such files
 * back.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup
{
	internal class ClassicArchiveRegistryIniBackup
		: IClassicArchiveRegistryIniBackup
	{
		private readonly IClassicArchiveRegistryIniSerializer _classicArchiveRegistryIniSerializer;
		private readonly ILogManager _logManager;

		public ClassicArchiveRegistryIniBackup(IClassicArchiveRegistryIniSerializer classicArchiveRegistryIniSerializer,
			ILogManager logManager)
		{
			_classicArchiveRegistryIniSerializer = classicArchiveRegistryIniSerializer;
			_logManager = logManager;
		}

		[LogAttribute]
		public virtual void Create(ClassicArchive classicArchive)
		{
			if (!Directory.Exists(classicArchive.StagingPath))
			{
				Directory.CreateDirectory(classicArchive.StagingPath);
			}

			_classicArchiveRegistryIniSerializer.Serialize(classicArchive.RegistryArchiveIni);
		}
	}
}
