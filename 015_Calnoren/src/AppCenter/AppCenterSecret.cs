/*
 * Supplies a fixed secret GUID, set once in the constructor and exposed read-only through the
 * interface property.
 */
using System;
using Foundation.AppCenter;

namespace Calnoren.AppCenter;

internal sealed class AppCenterSecret : IAppCenterSecret
{
    private readonly Guid appSecret;

    public Guid AppSecret => appSecret;

    public AppCenterSecret()
    {
        appSecret = new Guid("00000000-0000-0000-0000-000000000000");
    }
}
