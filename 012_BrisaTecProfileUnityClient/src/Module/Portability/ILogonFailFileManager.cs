/*
 * Declares writing, checking and deleting a logon-fail file keyed by ini hash, with an overload
 * that also records an exception.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
    public interface ILogonFailFileManager
    {
        void Write(Exception exception, string iniHash);
        void Write(string iniHash);
        bool Exists(string iniHash);
        void Delete(string iniHash);
    }
}
