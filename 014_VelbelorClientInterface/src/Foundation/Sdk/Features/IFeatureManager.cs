// Written for the callers in 014 (no file held it): which features are on; FeatureChanged names the
// feature whose state changed.
using System;
using Foundation.Common;

namespace Foundation.Sdk.Features
{
    public interface IFeatureManager
    {
        bool IsFeatureEnabled(FeatureKey key);

        event EventHandler<ValueEventArgs<FeatureKey>> FeatureChanged;
    }
}
