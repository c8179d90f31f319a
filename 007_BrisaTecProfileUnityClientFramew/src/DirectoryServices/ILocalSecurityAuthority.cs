/*
 * Contract to list an account's rights, test one privilege by name, and set one, the last
 * returning a long.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    public interface ILocalSecurityAuthority
    {
        IList<string> GetRights(string accountName);
        bool HasRight(string accountName, string privilegeName);
        long SetRight(string accountName, string privilegeName);
    }
}
