/*
 * Exposes one event, ValueChanged, declared with the plain EventHandler signature.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry
{
    public interface IRegistryWatcher
    {
        event EventHandler ValueChanged;
    }
}
