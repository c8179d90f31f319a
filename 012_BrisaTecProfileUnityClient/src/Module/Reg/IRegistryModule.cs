/*
 * Declares registry processing at logon and at post-logon. Each call receives a list of Registry
 * entries and an ini string.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Model;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Reg
{
   public interface IRegistryModule
   {
      void Logon(IList<Client.Common.Model.Registry> registries, string ini);
      void PostLogon(IList<Client.Common.Model.Registry> registries, string ini);
   }
}
