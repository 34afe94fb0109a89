// Written for the callers in 014 (no file held it): the signed-in user and their type.
using System;
using Foundation.Common;

namespace Vpn.Client.Services.Subscription
{
    public interface IUserService
    {
        UserType UserType { get; }

        event EventHandler<ValueEventArgs<UserType>> UserTypeChanged;

        bool SignedIn { get; }

        event EventHandler<ValueEventArgs<bool>> SignedInChanged;
    }
}
