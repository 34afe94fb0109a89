using UnifiedSDK.Core.Properties;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

/// <summary>
/// Weights values control arbitration. There are up to 16 sublayers that the platform can arbitrate.
/// Any filters that should be arbitrated are installed within each of these sublayers.
/// The default is to allow for all sublayers arbitration, however this can be controlled on a filter per filter basis.
/// That is, if control is required over which classification gets invoked first in a multi filter scenario.
/// The weight value is to order filter invocation within a sublayer. This weight value and will be calculated automatically or explicitly communicated.
/// </summary>
internal static class FilterWeight
{
    /// <summary>
    /// The filtering engine will automatically calculate a 64-bit effective weight.
    /// </summary>
    internal static WfpValue Automatic()
    {
        // Verify recognizes this shared instance by reference, so an equal but separate empty
        // value would fail verification.
        return WfpValue.Empty;
    }

    /// <summary>
    /// The filtering engine will use the 15-bit weight bit range within the 64-bit effective weight.
    /// </summary>
    /// <param name="value"></param>
    internal static WfpValue Range(byte value)
    {
        // Why take from the highest bits?
        // To avoid any collisions with recognized (i.e. locally assigned) values, not to mention tooling challenges that will arise from optically conflicting values.
        // To ensure consistency of effective values across a fleet of machines.
        // This is a public interface to force consistency of filter weight use without the onerous task for the caller of having to shift and position bits.
        // To ensure that an implementer doesn’t take the entire range and undermine the utility of this capability.
        // Weight precedence to allowed values (i.e. the lowest corresponding bit values available for use) are used before preference is given to a blocked/discarded value if they co-exist in
        // an identical weighting. This also means that in the case of absolutely identical weights, first attempt at addition wins as the last attempt at addition cannot quantitatively overwrite it.
        // This value will only ever take effect if a filter condition already resolved with a match.This is only to determine which filter “action” should take precedence.

        if (value > 15)
        {
            throw new ArgumentOutOfRangeException(nameof(value), ErrorMessages.WeightMustBeInTheRange15);
        }

        return WfpValue.Create(value);
    }

    /// <summary>
    /// A negative long wraps on the cast. For example, -1 becomes ulong.MaxValue.
    /// </summary>
    internal static WfpValue Effective(long value)
    {
        return WfpValue.Create((ulong)value);
    }

    /// <summary>
    /// Only the automatic empty value, a uint8 value of 15 or less, or a uint64 value are accepted.
    /// </summary>
    internal static void Verify(WfpValue value)
    {
        if (ReferenceEquals(value, WfpValue.Empty)) return;

        var t = default(UnsafeNativeMethods.FwpValue0);
        value.GetValue(ref t);

        // A uint8 value is treated as a range weight and must stay within 0 through 15.
        if (t.type == UnsafeNativeMethods.FwpDataType.FwpUint8)
        {
            var pweight = (byte)t.any;
            if (pweight > 15)
            {
                throw new ArgumentOutOfRangeException(nameof(value), ErrorMessages.WeightMustBeInTheRange15);
            }
        }
        else if (t.type != UnsafeNativeMethods.FwpDataType.FwpUint64)
        {
            throw new ArgumentOutOfRangeException(nameof(value), $"{nameof(Filter)} {nameof(Filter.Weight)} values must only be created using {nameof(FilterWeight)} class.");
        }
    }
}
