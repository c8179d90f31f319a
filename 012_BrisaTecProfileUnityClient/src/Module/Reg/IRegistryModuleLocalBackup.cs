/*
 * Declares logon and logoff handling of Registry entries for a given module. Each has a direct
 * form and an Async form.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Reg
{
   interface IRegistryModuleLocalBackup
   {
      void Logon(IEnumerable<Client.Common.Model.Registry> registries, Model.Module module);
      void Logoff(IEnumerable<Client.Common.Model.Registry> registries, Model.Module module);
      /// <summary>
      /// The Async forms return void, not a Task, so callers get nothing to await and see no
      /// failures through the return value.
      /// </summary>
      void LogonAsync(IEnumerable<Client.Common.Model.Registry> registries, Model.Module module);
      void LogoffAsync(IEnumerable<Client.Common.Model.Registry> registries, Model.Module module);
   }
}
