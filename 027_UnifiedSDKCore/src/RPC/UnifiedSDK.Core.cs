/*
 * Defines the two top-level envelopes of an RPC exchange: a request holding one optional
 * sub-request per feature area, and a response holding the matching sub-responses plus an error
 * slot and a configuration result. Each envelope is a plain holder of independent nullable members
 * with no shared state and no required call order. Newtonsoft.Json leaves out null members, so a
 * message carries only the areas that were set. Both classes implement IItem.Assign, which sets a
 * member by its property name, so generic code can fill an envelope one element at a time.
 */
namespace UnifiedSDK.Core.RPC {
  /// <summary>
  /// Request envelope: XmlSerializer writes it under the root element "Request" in the given schema
  /// namespace, and each feature property becomes a child element named after the property. Any
  /// member may be null; a null member is left out of JSON output and does not appear as an element
  /// in XML output.
  /// </summary>
  [System.Serializable()]
  [System.Xml.Serialization.XmlRoot("Request", Namespace="http://schemas.example/RPSchema.xsd")]
  public sealed class RootRequest : UnifiedSDK.Core.RPC.IItem {

    /// <summary>
    /// Backing fields hold the values exactly as assigned; the properties below neither validate
    /// nor copy them, so callers share the referenced sub-request objects.
    /// </summary>
    private UnifiedSDK.Core.RPC.Vpn.VpnRequest vpn;

    private UnifiedSDK.Core.RPC.Firewall.FirewallRequest firewall;

    private UnifiedSDK.Core.RPC.Throttling.ThrottlingRequest throttling;

    private UnifiedSDK.Core.RPC.Bypass.BypassDomainsRequest bypassDomains;

    private UnifiedSDK.Core.RPC.Bypass.BypassProcessesRequest bypassProcesses;

    private UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnDomainsRequest routeViaVpnDomains;

    private UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnProcessesRequest routeViaVpnProcesses;

    private UnifiedSDK.Core.RPC.Fireshield.FireshieldRequest fireshield;

    private UnifiedSDK.Core.RPC.SdkSettings.SdkSettingsRequest sdkSettings;

    /// <summary>
    /// The JSON and XML Order values run 0 to 8 in declaration order, so both formats emit the
    /// areas in the same sequence. XmlSerializer rejects a type where only some serialized members
    /// carry Order, so any new property here needs its own Order value.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore, Order= 0)]
    [System.Xml.Serialization.XmlElement(Order = 0)]
    public UnifiedSDK.Core.RPC.Vpn.VpnRequest Vpn {
      get {
        return this.vpn;
      }
      set {
        this.vpn = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore, Order= 1)]
    [System.Xml.Serialization.XmlElement(Order = 1)]
    public UnifiedSDK.Core.RPC.Firewall.FirewallRequest Firewall {
      get {
        return this.firewall;
      }
      set {
        this.firewall = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore, Order= 2)]
    [System.Xml.Serialization.XmlElement(Order = 2)]
    public UnifiedSDK.Core.RPC.Throttling.ThrottlingRequest Throttling {
      get {
        return this.throttling;
      }
      set {
        this.throttling = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore, Order= 3)]
    [System.Xml.Serialization.XmlElement(Order = 3)]
    public UnifiedSDK.Core.RPC.Bypass.BypassDomainsRequest BypassDomains {
      get {
        return this.bypassDomains;
      }
      set {
        this.bypassDomains = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore, Order= 4)]
    [System.Xml.Serialization.XmlElement(Order = 4)]
    public UnifiedSDK.Core.RPC.Bypass.BypassProcessesRequest BypassProcesses {
      get {
        return this.bypassProcesses;
      }
      set {
        this.bypassProcesses = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore, Order= 5)]
    [System.Xml.Serialization.XmlElement(Order = 5)]
    public UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnDomainsRequest RouteViaVpnDomains {
      get {
        return this.routeViaVpnDomains;
      }
      set {
        this.routeViaVpnDomains = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore, Order= 6)]
    [System.Xml.Serialization.XmlElement(Order = 6)]
    public UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnProcessesRequest RouteViaVpnProcesses {
      get {
        return this.routeViaVpnProcesses;
      }
      set {
        this.routeViaVpnProcesses = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore, Order= 7)]
    [System.Xml.Serialization.XmlElement(Order = 7)]
    public UnifiedSDK.Core.RPC.Fireshield.FireshieldRequest Fireshield {
      get {
        return this.fireshield;
      }
      set {
        this.fireshield = value;
      }
    }

    /// <summary>
    /// SdkSettings is last in both formats (Order 8); a member added after it would take Order 9 in
    /// both attributes to keep JSON and XML aligned.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore, Order= 8)]
    [System.Xml.Serialization.XmlElement(Order = 8)]
    public UnifiedSDK.Core.RPC.SdkSettings.SdkSettingsRequest SdkSettings {
      get {
        return this.sdkSettings;
      }
      set {
        this.sdkSettings = value;
      }
    }

    /// <summary>
    /// Implemented explicitly, so this method is reachable only through an IItem reference, not
    /// through a RootRequest variable. Matching is by exact, case-sensitive property name.
    /// </summary>
    void UnifiedSDK.Core.RPC.IItem.Assign(string name, object value) {
      // A null name matches no case and falls through to the ArgumentException below, the same as
      // an unknown name.
      switch (name) {
        case "Vpn":
          // The "as" cast never throws: a value of the wrong type becomes null and clears Vpn. For
          // example, passing a FirewallResponse under "Vpn" leaves Vpn null rather than failing.
          // The same holds for every case below.
          this.Vpn = value as UnifiedSDK.Core.RPC.Vpn.VpnRequest;
          return;
        case "Firewall":
          this.Firewall = value as UnifiedSDK.Core.RPC.Firewall.FirewallRequest;
          return;
        case "Throttling":
          this.Throttling = value as UnifiedSDK.Core.RPC.Throttling.ThrottlingRequest;
          return;
        case "BypassDomains":
          this.BypassDomains = value as UnifiedSDK.Core.RPC.Bypass.BypassDomainsRequest;
          return;
        case "BypassProcesses":
          this.BypassProcesses = value as UnifiedSDK.Core.RPC.Bypass.BypassProcessesRequest;
          return;
        case "RouteViaVpnDomains":
          this.RouteViaVpnDomains = value as UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnDomainsRequest;
          return;
        case "RouteViaVpnProcesses":
          this.RouteViaVpnProcesses = value as UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnProcessesRequest;
          return;
        case "Fireshield":
          this.Fireshield = value as UnifiedSDK.Core.RPC.Fireshield.FireshieldRequest;
          return;
        case "SdkSettings":
          this.SdkSettings = value as UnifiedSDK.Core.RPC.SdkSettings.SdkSettingsRequest;
          return;
      }
      // Reached only when no case matched. The message carries the rejected name, and "name" is
      // given as the parameter name.
      throw new System.ArgumentException("Invalid element: " + name, "name");
    }
  }

  /// <summary>
  /// Response envelope: XmlSerializer writes it under the root element "Response" in the same
  /// namespace as the request. Unlike the request, its properties carry no Order attributes, so the
  /// serializers choose the element order themselves.
  /// </summary>
  [System.Serializable()]
  [System.Xml.Serialization.XmlRoot("Response", Namespace="http://schemas.example/RPSchema.xsd")]
  public sealed class RootResponse : UnifiedSDK.Core.RPC.IItem {

    /// <summary>
    /// The error slot sits alongside the per-area results, and nothing here prevents a response
    /// from holding an error and results at the same time.
    /// </summary>
    private MethodResponse error;

    private UnifiedSDK.Core.RPC.Vpn.VpnResponse vpn;

    private UnifiedSDK.Core.RPC.Firewall.FirewallResponse firewall;

    private UnifiedSDK.Core.RPC.Throttling.ThrottlingResponse throttling;

    private UnifiedSDK.Core.RPC.Bypass.BypassDomainsResponse bypassDomains;

    private UnifiedSDK.Core.RPC.Bypass.BypassProcessesResponse bypassProcesses;

    private UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnDomainsResponse routeViaVpnDomains;

    private UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnProcessesResponse routeViaVpnProcesses;

    private UnifiedSDK.Core.RPC.Fireshield.FireshieldResponse fireshield;

    private UnifiedSDK.Core.RPC.SdkSettings.SdkSettingsResponse sdkSettings;

    /// <summary>
    /// Configuration has no counterpart in RootRequest, so this result is not tied to a request
    /// member of the same name.
    /// </summary>
    private UnifiedSDK.Core.RPC.Configuration.ConfigurationResponse configuration;

    /// <summary>
    /// Every response property omits nulls in JSON, so a reply with only Error set serializes as a
    /// single member.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public MethodResponse Error {
      get {
        return this.error;
      }
      set {
        this.error = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.Vpn.VpnResponse Vpn {
      get {
        return this.vpn;
      }
      set {
        this.vpn = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.Firewall.FirewallResponse Firewall {
      get {
        return this.firewall;
      }
      set {
        this.firewall = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.Throttling.ThrottlingResponse Throttling {
      get {
        return this.throttling;
      }
      set {
        this.throttling = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.Bypass.BypassDomainsResponse BypassDomains {
      get {
        return this.bypassDomains;
      }
      set {
        this.bypassDomains = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.Bypass.BypassProcessesResponse BypassProcesses {
      get {
        return this.bypassProcesses;
      }
      set {
        this.bypassProcesses = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnDomainsResponse RouteViaVpnDomains {
      get {
        return this.routeViaVpnDomains;
      }
      set {
        this.routeViaVpnDomains = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnProcessesResponse RouteViaVpnProcesses {
      get {
        return this.routeViaVpnProcesses;
      }
      set {
        this.routeViaVpnProcesses = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.Fireshield.FireshieldResponse Fireshield {
      get {
        return this.fireshield;
      }
      set {
        this.fireshield = value;
      }
    }

    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.SdkSettings.SdkSettingsResponse SdkSettings {
      get {
        return this.sdkSettings;
      }
      set {
        this.sdkSettings = value;
      }
    }

    /// <summary>
    /// Last response member; like the others it is neither validated nor copied when assigned.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(NullValueHandling= Newtonsoft.Json.NullValueHandling.Ignore)]
    public UnifiedSDK.Core.RPC.Configuration.ConfigurationResponse Configuration {
      get {
        return this.configuration;
      }
      set {
        this.configuration = value;
      }
    }

    /// <summary>
    /// Public, unlike the request's explicit implementation, so callers can invoke it directly on a
    /// RootResponse. The cases cover the same names as the request plus Error and Configuration,
    /// for eleven names in all.
    /// </summary>
    public void Assign(string name, object value) {
      switch (name) {
        case "Error":
          // A value that is not a MethodResponse, null included, clears Error through the "as"
          // cast instead of raising an exception. This lets a caller reset the slot by passing
          // null.
          this.Error = value as MethodResponse;
          return;
        case "Vpn":
          this.Vpn = value as UnifiedSDK.Core.RPC.Vpn.VpnResponse;
          return;
        case "Firewall":
          this.Firewall = value as UnifiedSDK.Core.RPC.Firewall.FirewallResponse;
          return;
        case "Throttling":
          this.Throttling = value as UnifiedSDK.Core.RPC.Throttling.ThrottlingResponse;
          return;
        case "BypassDomains":
          this.BypassDomains = value as UnifiedSDK.Core.RPC.Bypass.BypassDomainsResponse;
          return;
        case "BypassProcesses":
          this.BypassProcesses = value as UnifiedSDK.Core.RPC.Bypass.BypassProcessesResponse;
          return;
        case "RouteViaVpnDomains":
          this.RouteViaVpnDomains = value as UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnDomainsResponse;
          return;
        case "RouteViaVpnProcesses":
          this.RouteViaVpnProcesses = value as UnifiedSDK.Core.RPC.RouteViaVpn.RouteViaVpnProcessesResponse;
          return;
        case "Fireshield":
          this.Fireshield = value as UnifiedSDK.Core.RPC.Fireshield.FireshieldResponse;
          return;
        case "SdkSettings":
          this.SdkSettings = value as UnifiedSDK.Core.RPC.SdkSettings.SdkSettingsResponse;
          return;
        // Handled only on the response side: passing "Configuration" to RootRequest's Assign
        // reaches that method's ArgumentException instead.
        case "Configuration":
          this.Configuration = value as UnifiedSDK.Core.RPC.Configuration.ConfigurationResponse;
          return;
      }
      // An unrecognized or null name throws here after no case matches. No member changes before
      // the throw, so the envelope is left as it was.
      throw new System.ArgumentException("Invalid element: " + name, "name");
    }
  }
}
