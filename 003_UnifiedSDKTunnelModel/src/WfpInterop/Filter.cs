using UnifiedSDK.Core.Properties;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

/// <summary>
/// Filters are the mechanism by which traffic can be inspected/modified across any of the WFP fixed callout layers.
/// They provide the exact match criteria (conditions) that will determine whether a packet and its fields flowing through the layer will
/// invoke a callout and therefore allow custom filtering and transformation.
/// For example, in order for some custom code to be invoked for dropping a packet arriving on the transport layer on a destination port of 80
/// a filter is required to specify that exact condition. A filter thereafter needs to be appended to this filter in the form of an individual filter
/// or as a single condition in a filter with multiple conditions. This action is where developers have the power and flexibility of setting multiple
/// conditions to apply at once (e.g. ip.src == 10.10.10.10 && ip.dst == 192.168.1.1). A filter can then be appended to whatever WFP sublayer is most
/// appropriate to the intent of the filter. Sublayers control arbitration which is the act of managing multiple filters so that they only invoke the
/// most appropriate callout. For example, say there are multiple community filters: one applying DNS sinkholing, the other allowing certain traffic,
/// there are multiple filters that could invoke their callout code from those two different purposes, and those filters could even overlap. Sublayers allow
/// developers to control invocation priority such that a DNS filter will always invoke before any packet allow filter, but at the same time if it is a DNS
/// query for a ‘bad’ domain that is allowed, the allow filter still invokes. So in summary, sublayers provide specific support for multiple overlapping
/// filters and modifying invocation order.A developer can then classify what occurs inside the associated callout code and finally "action" the outcome of
/// that classification such as "absorb and inspect", "permit" or "deny" - it is also possible to request more information on top of invoking (but
/// acting differently to a “permit”).For more information on the decisions that can be performed à https://learn.microsoft.com/en-us/windows/win32/fwp/classifying-decisions#decision-category-precedence.
/// See diagram below for a visualization of where the fixed and basic operation callouts operate relative to a packet flow and one another. Refer to Fixed
/// Layers and Associated Data https://learn.microsoft.com/en-us/windows/win32/fwp/fwpm-layer-inbound-ipsec-packet-v6#associated-data>for more detail on
/// where these callouts operate relative to packet flow.
/// The filter which contains the conditions/callout (conditions are attached to the filter to ensure more than just a particular callout is executed),
/// must first be added to a “sublayer”.
/// Filter rogress:
/// 1. Determine what layer filter will operate on (https://learn.microsoft.com/en-us/windows/win32/fwp/management-filtering-layer-identifiers--fwpmu-layer-).
/// 2. Determine what conditions it needs (what is it you're trying to invoke?).
/// 3. Create a filter, and attach your conditions to it.
/// 4. Add filter to the sublayer.Adding the filter to a sublayer is the action that commits its operation. There is nothing more that needs to be done at this point.Filtering engine support is
/// effective immediately for all updates to the layer in the direction it was installed.
/// While the previous workflow was initially designed for kernel driver development (which has processes in a specific order to ensure code and systems are initialized), mapping it to WFP API
/// again, is straightforward and well documented. See https://learn.microsoft.com/en-us/windows/win32/fwp/management-filtering-objects>.
/// <see href="https://learn.microsoft.com/en-us/windows/win32/fwp/classifying-decisions"/>
/// </summary>
internal sealed class Filter : WfpObject, IEquatable<Filter>
{
    /// <summary>
    /// A new random key per filter, so two otherwise equal filters still have different dictionary
    /// keys.
    /// </summary>
    private Guid key = Guid.NewGuid();

    internal Guid Key
    {
        get => key;
        set
        {
            // Once sealed, the key is fixed because the sublayer dictionary and the engine both
            // refer to it.
            if (IsSealed())
            {
                throw new InvalidOperationException(ErrorMessages.YouCantModifyFilterKeyAfterItHasBeenAdded);
            }

            key = value;
        }
    }

    private Layer? layer;

    internal Layer? Layer
    {
        get => layer;
        set
        {
            ThrowIfSealed();
            layer = value;
        }
    }

    private WfpValue weight = FilterWeight.Automatic();

    internal WfpValue Weight
    {
        get => weight;
        set
        {
            // Verified before the sealed check, so an invalid weight throws
            // ArgumentOutOfRangeException even on a sealed filter.
            FilterWeight.Verify(value);

            ThrowIfSealed();
            weight = value;
        }
    }

    /// <summary>
    /// Not guarded by sealing. It feeds equality, hashing and the log ordering only, while Weight
    /// is what the engine receives.
    /// </summary>
    internal byte SourceWeight { get; set; }
    
    private Condition? condition;
    internal Condition? Condition
    {
        get => condition;
        set
        {
            ThrowIfSealed();
            condition = value;
        }
    }

    private FilterAction? action;
    internal FilterAction? Action
    {
        get => action;
        set
        {
            ThrowIfSealed();
            action = value;
        }
    }

    internal Session? Session { get; set; }

    public override string ToString()
    {
        return $"Weight: {SourceWeight}, Name: {Name}, Description: {Description}, Layer: {Layer}, Action: {Action}, Key: {Key}, Condition: {Condition}";
    }

    /// <summary>
    /// Identity for duplicate detection ignores Key and Weight and compares names, descriptions and
    /// conditions case-insensitively through their text form.
    /// </summary>
    public override bool Equals(object? other)
    {
        return Equals(other as Filter);
    }

    public override int GetHashCode()
    {
        var hash = 17;

        hash = hash * 23 + (Name?.GetHashCode() ?? 0);
        hash = hash * 23 + (Description?.GetHashCode() ?? 0);
        // Action and Layer are not null-checked here, so hashing a filter without them throws.
        hash = hash * 23 + Action.GetHashCode();
        hash = hash * 23 + Layer.GetHashCode();
        hash = hash * 23 + SourceWeight.GetHashCode();
        // Name, description and condition text are hashed case-sensitively while Equals compares
        // them ignoring case, so two equal filters can get different hashes.
        hash = hash * 23 + (Condition?.ToString()?.GetHashCode() ?? 0);

        return hash;
    }

    public bool Equals(Filter? other)
    {
        if (other != null)
        {
            if (((Name == null && other.Name == null) || (Name != null && other.Name != null && Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase))) &&
                ((Description == null && other.Description == null) || (Description != null && other.Description != null && Description.Equals(other.Description, StringComparison.OrdinalIgnoreCase))) &&
                Action!.Equals(other.Action) &&
                Layer!.Equals(other.Layer) &&
                SourceWeight.Equals(other.SourceWeight) &&
                ((Condition == null && other.Condition == null) || (Condition != null && other.Condition != null && Condition.ToString().Equals(other.Condition.ToString(), StringComparison.OrdinalIgnoreCase))))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Does nothing for an unsealed filter, since it has no session.
    /// </summary>
    internal void Delete()
    {
        Session?.DeleteFilter(this);
    }

    /// <summary>
    /// Sealing is one-way. A second call throws, and afterwards Key, Layer, Weight, Condition and
    /// Action are frozen.
    /// </summary>
    internal void Seal(Session session)
    {
        ThrowIfSealed();
        Session = session;
    }

    protected override bool IsSealed()
    {
        return Session != null;
    }
}

/// <summary>
/// Name and description default to empty strings. Without WithWeight the weight is automatic and
/// the source weight stays 0.
/// </summary>
internal sealed class FilterBuilder
{
    private readonly string name = string.Empty;
    private readonly string description = string.Empty;
    private Guid key = Guid.NewGuid();
    private WfpValue weight = FilterWeight.Automatic();
    private byte sourceWeight;
    private Layer? layer;
    private Condition? condition;
    private FilterAction? action;

    internal FilterBuilder()
    {
    }

    internal FilterBuilder(string name)
    {
        this.name = name;
    }

    internal FilterBuilder(string name, string description)
    {
        this.name = name;
        this.description = description;
    }

    internal static FilterBuilder Create()
    {
        return new FilterBuilder();
    }

    internal static FilterBuilder Create(string name)
    {
        return new FilterBuilder(name);
    }

    internal static FilterBuilder Create(string name, string description)
    {
        return new FilterBuilder(name, description);
    }

    internal FilterBuilder WithKey(Guid key)
    {
        this.key = key;
        return this;
    }

    /// <summary>
    /// Only 0 through 15 are accepted. For example, 10 sets both the engine weight range value and
    /// SourceWeight to 10.
    /// </summary>
    internal FilterBuilder WithWeight(byte weight)
    {
        this.weight = FilterWeight.Range(weight);
        sourceWeight = weight;
        return this;
    }

    internal FilterBuilder WithLayer(Layer layer)
    {
        this.layer = layer;
        return this;
    }

    internal FilterBuilder WithPolicy(FilterAction action)
    {
        this.action = action;
        return this;
    }

    internal FilterBuilder WithCondition(Condition condition)
    {
        // Repeated calls AND the conditions together into one flattened conjunction.
        this.condition = this.condition == null ? condition : this.condition & condition;
        return this;
    }

    internal FilterBuilder WithAppCondition(string path)
    {
        return WithCondition(Field.AleAppId == path);
    }

    internal FilterBuilder WithLocalAddressCondition(System.Net.IPAddress address)
    {
        return WithCondition(Field.LocalIpAddress == address);
    }

    internal FilterBuilder WithLocalAddressRangeCondition(System.Net.IPAddress address, byte mask)
    {
        return WithCondition(Field.LocalIpAddress.In(address, mask));
    }

    internal FilterBuilder WithRemoteAddressCondition(System.Net.IPAddress address)
    {
        return WithCondition(Field.RemoteIpAddress == address);
    }

    internal FilterBuilder WithRemoteAddressRangeCondition(System.Net.IPAddress address, byte mask)
    {
        return WithCondition(Field.RemoteIpAddress.In(address, mask));
    }

    /// <summary>
    /// A negative index wraps on the cast, so -1 becomes 4294967295.
    /// </summary>
    internal FilterBuilder WithNetworkInterfaceCondition(int index)
    {
        return WithCondition(Field.InterfaceIndex == (uint)index);
    }

    internal FilterBuilder WithProtocolCondition(System.Net.Sockets.ProtocolType protocolType)
    {
        return WithCondition(Field.IpProtocol == protocolType);
    }

    /// <summary>
    /// The cast truncates silently. For example, 65616 becomes 80.
    /// </summary>
    internal FilterBuilder WithLocalPortCondition(int port)
    {
        return WithCondition(Field.LocalPort == (ushort)port);
    }

    internal FilterBuilder WithRemotePortCondition(int port)
    {
        return WithCondition(Field.RemotePort == (ushort)port);
    }

    /// <summary>
    /// The setters run on a new, unsealed filter, so none of them throw for being sealed. Weight is
    /// still verified.
    /// </summary>
    internal Filter Build()
    {
        var filter = new Filter
        {
            Key = key,
            Name = name,
            Description = description,
            Action = action,
            Condition = condition,
            Layer = layer,
            Weight = weight,
            SourceWeight = sourceWeight
        };

        return filter;
    }
}
