/*
 * Declares a single Create call on a ClassicArchive that returns a bool result.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup
{
   internal interface IClassicArchiveRegistryBackup
   {
      bool Create(ClassicArchive classicArchive);
   }
}
