/*
 * Holds one field comparison and turns it into a native WFP filter condition. Field types create
 * it from their operators. Session calls CreateConditionPtr to get an unmanaged one-element
 * condition array, puts its address into the filter, and disposes it after the native add. The
 * source value is kept only for ToString.
 */
using System;
using System.Runtime.InteropServices;
using UnifiedSDK.Core.Properties;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class MatchCondition : Condition, IDisposable
{
    private readonly object sourceValue;

    internal MatchCondition(
        Field field,
        MatchType matchType,
        WfpValue? value,
        object sourceValue)
    {
        Field = field;
        MatchType = matchType;
        Value = value;
        this.sourceValue = sourceValue;
    }

    internal Field Field { get; }

    internal MatchType MatchType { get; }

    internal WfpValue? Value { get; }

    public void Dispose()
    {
        Value.TryDispose();
    }

    public override string ToString()
    {
        return $"{Field.Name} {MatchType} {this.sourceValue}";
    }

    /// <summary>
    /// The cast is by number, so each MatchType value must equal the corresponding native match
    /// type number.
    /// </summary>
    internal static UnsafeNativeMethods.FwpMatchType GetMatchType(MatchType matchType)
    {
        return (UnsafeNativeMethods.FwpMatchType)matchType;
    }

    /// <summary>
    /// A null Value is written as WfpValue.Empty rather than failing.
    /// </summary>
    internal override void CreateCondition(ref UnsafeNativeMethods.FwpmFilterCondition0 condition0)
    {
        condition0.fieldKey = Field.FieldKey;
        condition0.matchType = GetMatchType(MatchType);

        (Value ?? WfpValue.Empty).GetValue(ref condition0.conditionValue);
    }

    /// <summary>
    /// The caller owns the returned block and must dispose it once the native call that reads it
    /// has returned.
    /// </summary>
    internal override FwpmConditionPtr CreateConditionPtr()
    {
        var condition = new FwpmConditionPtr(count: 1);

        var value = new UnsafeNativeMethods.FwpmFilterCondition0();
        this.CreateCondition(ref value);

        Marshal.StructureToPtr(
            structure: value,
            ptr: condition.DangerousGetHandle(),
            fDeleteOld: false);

        return condition;
    }
}
