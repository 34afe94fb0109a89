/*
 * Models WFP filter conditions. Each leaf writes one native FwpmFilterCondition0, and the &
 * operator combines conditions into a ConjunctionCondition. Its constructor flattens nested
 * conjunctions, so (a & b) & c holds a flat array of three. CreateConditionPtr then fills a native
 * buffer with that many structs.
 */
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

/// <summary>
/// Defines the match condition.
/// </summary>
internal abstract class Condition
{
    internal abstract void CreateCondition(ref UnsafeNativeMethods.FwpmFilterCondition0 condition0);

    internal abstract FwpmConditionPtr CreateConditionPtr();

    public static Condition operator &(Condition left, Condition right)
    {
        return new ConjunctionCondition(left, right);
    }

    protected Condition()
    {
    }
}

internal sealed class ConjunctionCondition : Condition, IDisposable
{
    internal ConjunctionCondition(Condition left, Condition right)
    {
        var conditions = new List<Condition>();
        // Flattening keeps the array one level deep, because CreateConditionPtr calls
        // CreateCondition on each member and a nested conjunction would throw there.
        if (left is ConjunctionCondition cLeft)
        {
            conditions.AddRange(cLeft.Conditions);
        }
        else
        {
            conditions.Add(left);
        }
        if (right is ConjunctionCondition cRight)
        {
            conditions.AddRange(cRight.Conditions);
        }
        else
        {
            conditions.Add(right);
        }
        Conditions = [.. conditions];
    }

    internal Condition[] Conditions { get; }

    public void Dispose()
    {
        foreach (var item in Conditions)
        {
            item.TryDispose();
        }
    }

    public override string ToString()
    {
        // Filter.Equals compares conditions by this text, case-insensitively.
        return string.Join(" && ", Conditions.Select(p => p.ToString()));
    }

    internal override void CreateCondition(ref UnsafeNativeMethods.FwpmFilterCondition0 condition0)
    {
        // A conjunction has no single native struct and is written only through
        // CreateConditionPtr.
        throw new InvalidOperationException();
    }

    internal override FwpmConditionPtr CreateConditionPtr()
    {
        var structSize = Marshal.SizeOf(typeof(UnsafeNativeMethods.FwpmFilterCondition0));

        var conditionPtr = new FwpmConditionPtr(Conditions.Length);
        for (var i = 0; i < Conditions.Length; i++)
        {
            var condition = new UnsafeNativeMethods.FwpmFilterCondition0();
            Conditions[i].CreateCondition(ref condition);

            // Element i goes at byte offset structSize * i, so three conditions of size S land at
            // offsets 0, S and 2S.
            Marshal.StructureToPtr(condition, IntPtr.Add(conditionPtr.DangerousGetHandle(), structSize * i), false);
        }
        return conditionPtr;
    }
}
