using System;
using System.Globalization;
using System.Linq;

namespace UnifiedSDK.Core.RPC.Events;

/// <summary>
/// Represents a resource that was blocked as unsafe.
/// </summary>
[Serializable]
public class HydraUnsafeBlockedResource : IEquatable<HydraUnsafeBlockedResource>
{
    /// <summary>
    /// The resource blocked.
    /// </summary>
    public string Resource { get; set; }

    /// <summary>
    /// Protocol of the resource blocked.
    /// </summary>
    public int Proto { get; set; }

    /// <summary>
    /// Port associated with the resource blocked.
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    /// Encoded type of resource blocked.
    /// </summary>
    public int Type { get; set; }

    /// <summary>
    /// Label of the category where the resource belonged to.
    /// </summary>
    public string CategoryLabel { get; set; }

    /// <summary>
    /// ID of the category within the Fireshield configuration.
    /// </summary>
    public int CategoryId { get; set; }

    /// <summary>
    /// The list of category sources.
    /// </summary>
    public string[] Sources { get; set; }

    /// <summary>
    /// Sources array length.
    /// </summary>
    public int SourcesLength { get; set; }

    /// <summary>
    /// Custom labels array.
    /// </summary>
    public string[] CustomLabels { get; set; }

    /// <summary>
    /// CustomLabels length.
    /// </summary>
    public int CustomLabelsLength { get; set; }

    /// <summary>
    /// Action of the category rules match.
    /// </summary>
    public int Action { get; set; }

    /// <summary>Determines if two <see cref="HydraUnsafeBlockedResource"/> are equal.</summary>
    /// <param name="left">Left parameter.</param>
    /// <param name="right">Right parameter.</param>
    /// <returns>True if both are equal, false otherwise.</returns>
    public static bool operator ==(HydraUnsafeBlockedResource left, HydraUnsafeBlockedResource right)
    {
        // Two null references compare equal.
        if(ReferenceEquals(left, null) && ReferenceEquals(right, null))
        {
            return true;
        }

        // Null on the left only is unequal; a null right is handled by Equals, which returns
        // false.
        if(ReferenceEquals(left, null))
        {
            return false;
        }

        // Equals is used here so the operator and Equals always agree.
        return left.Equals(right);
    }

    /// <summary>Determines if two <see cref="HydraUnsafeBlockedResource"/> are not equal.</summary>
    /// <param name="left">Left parameter.</param>
    /// <param name="right">Right parameter.</param>
    /// <returns>True if both are not equal, false otherwise.</returns>
    public static bool operator !=(HydraUnsafeBlockedResource left, HydraUnsafeBlockedResource right)
    {
        if(ReferenceEquals(left, null) && ReferenceEquals(right, null))
        {
            return false;
        }

        if (ReferenceEquals(left, null))
        {
            return true;
        }

        // Mirrors ==, so that a != b is exactly !(a == b) in every null case.
        return !left.Equals(right);
    }

    /// <summary>Determines if two <see cref="HydraUnsafeBlockedResource"/> are equal.</summary>
    /// <param name="other">The other object.</param>
    /// <returns>True if both are equal, false otherwise.</returns>
    public bool Equals(HydraUnsafeBlockedResource other)
    {
        // Resource and CategoryLabel compare without regard to case, while array elements compare
        // case-sensitively through SequenceEqual. A null Resource or CategoryLabel on this
        // instance throws NullReferenceException.
        return !ReferenceEquals(other, null) &&
                Resource.Equals(other.Resource, StringComparison.OrdinalIgnoreCase) &&
                CategoryLabel.Equals(other.CategoryLabel, StringComparison.OrdinalIgnoreCase) &&
                ArraysEqual(Sources, other.Sources) &&
                ArraysEqual(CustomLabels, other.CustomLabels) &&
                Proto == other.Proto &&
                Port == other.Port &&
                Type == other.Type &&
                CategoryId == other.CategoryId &&
                SourcesLength == other.SourcesLength &&
                CustomLabelsLength == other.CustomLabelsLength &&
                Action == other.Action;
    }

    /// <summary>
    /// Two null arrays are equal; one null and one non-null are not; otherwise the elements must
    /// match in the same order.
    /// </summary>
    private static bool ArraysEqual(string[] left, string[] right)
    {
        return ReferenceEquals(left, right) ||
                (left != null && right != null && left.SequenceEqual(right));
    }

    /// <summary>Determines if two <see cref="HydraUnsafeBlockedResource"/> are equal.</summary>
    /// <param name="obj">The other object.</param>
    /// <returns>True if both are equal, false otherwise.</returns>
    public override bool Equals(object obj)
    {
        // Any other type, or null, gives false.
        if(obj is HydraUnsafeBlockedResource o)
        {
            return Equals(o);
        }
        return false;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Uses only Resource, Proto, Port and CategoryLabel; objects equal under Equals share
        // these, so equal objects hash alike. Resource and CategoryLabel use a case-insensitive
        // string hash, matching Equals. Example: Proto 6 and Port 443
        // add 2658 before the XOR.
        return ((StringComparer.OrdinalIgnoreCase.GetHashCode(Resource) * 397) + (Proto * Port)) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(CategoryLabel);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // InvariantCulture keeps the numbers free of locale formatting. string.Join with a null
        // array throws ArgumentNullException.
        return string.Format(CultureInfo.InvariantCulture,
            "Resource: {0}, CategoryLabel: {1}, Sources: [{2}], CustomLabels: [{3}], Proto: {4}, Port: {5}, Type: {6}, CategoryId: {7}, SourcesLength: {8}, CustomLabelsLength: {9}, Action: {10}",
            Resource, CategoryLabel, string.Join(",", Sources), string.Join(",", CustomLabels), Proto, Port, Type, CategoryId, SourcesLength, CustomLabelsLength, Action);
    }
}
