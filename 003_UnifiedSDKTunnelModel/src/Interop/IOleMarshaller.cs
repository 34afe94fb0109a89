/*
 * Contract to register an interface type and later unregister it.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Interop
{
    interface IOleMarshaller
    {
        void Register(Type interfaceType);
        void Unregister();
    }
}
