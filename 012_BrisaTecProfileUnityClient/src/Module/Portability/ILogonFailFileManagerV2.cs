/*
 * Declares the same write, exists and delete operations keyed by uid instead of ini hash.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
    public interface ILogonFailFileManagerV2
    {
        void Write(Exception exception, string uid);
        void Write(string uid);
        bool Exists(string uid);
        void Delete(string uid);
    }
}
