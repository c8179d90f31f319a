/*
 * Declares a single Create call on a ClassicArchive that returns nothing to the caller.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup
{
   internal interface IClassicArchiveRegistryIniBackup
   {
      void Create(ClassicArchive classicArchive);
   }
}
