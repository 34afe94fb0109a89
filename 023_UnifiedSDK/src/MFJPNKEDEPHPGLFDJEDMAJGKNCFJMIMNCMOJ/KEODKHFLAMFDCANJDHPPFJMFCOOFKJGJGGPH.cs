/*
 * Splits domains out of the tunnel by watching DNS traffic. UpdateDomains keeps a map of
 * upper-cased domains, and the state handler installs inspect rules for inbound UDP with 53 on the
 * tunnel interface's addresses, then enables the module. Once running and subscribed, each DNS
 * response from remote port 53 is parsed. Each answered domain is matched against every entry's
 * RegexPattern, and each resolved address gets an exclusion through the bypass handler and route
 * manager, plus filtering rules: Permit from primary-interface addresses, Block from tunnel
 * addresses. syncRoot guards the per-address state shared by the packet handler, domain sync,
 * unsubscribe and cleanup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using NJAAGBIJLKKGDPDGECLBINPBIJKNADIBDLHC;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace MFJPNKEDEPHPGLFDJEDMAJGKNCFJMIMNCMOJ;

/// <summary>
/// Firewall module that bypasses domains from tunneling
/// </summary>
internal sealed class KEODKHFLAMFDCANJDHPPFJMFCOOFKJGJGGPH : HJMIAHPJFCMFBOHFCBLOCPHEDHGJJEAOLJHK, IBypassDomainsModule, IFirewallModule
{
    // The service provider
    private readonly IServiceProvider serviceProvider;

    // The DNS message parser
    private readonly GGJBHCAGKEFCHLGEIFMHACMAHCEPKALPHJAJ.FHDJDOKJANBGPIALENGPEKJFCICNCNHEMIPH dnsParser;

    /// <summary>
    /// The list of bypass domains
    /// </summary>
    private readonly ConcurrentDictionary<string, APOAEEGMGMLHGKKGPOOJLIHKNFKKAHEIADNF> bypassDomains = new ConcurrentDictionary<string, APOAEEGMGMLHGKKGPOOJLIHKNFKKAHEIADNF>();

    // Lock object for synchronization
    private readonly object syncRoot;

    // The excluded addresses
    private readonly FDEFJMKCIGGFCPKGACFBIFHECFNPECJIFFGB excludedAddresses;

    // The route manager
    private readonly FJIHALLNIHMFDEEEIMELENJECFANAMCLBJKH.CFOJFFLOELKPKBHKDPIKICDDPNMDEIEPBJJL routeManager;

    // The handler of excluded addresses
    private readonly IKCDGDIMLMOIKFMCDKFELCEJLAMBDKJIKIKA.MEAJEFFKALJLJLEGJGFMCNHIGIBFEAIMOOAN bypassHandler;

    // The UDP events
    private FFFPGFNBPBJMICKMCGFNDOLCOKBGHCIJAFMH.FEIBBDOILCLEDPCMCGIBCJMKOPOHNBCMKMEA udpEvents;

    // The tunnel provider
    private LMPCHFNBJOPCAHBLONGLGACIOKJPOGKLGJDO.FFALKGHDCINOFNHEDDFBDILPIIDIEDFDHLEI tunnelProvider;

    // The operational state
    private OperationalState operationalState;

    // The DNS filtering rules
    private IEnumerable<FilteringRule> dnsRules;

    // The disposed flag
    private bool disposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="KEODKHFLAMFDCANJDHPPFJMFCOOFKJGJGGPH"/> class
    /// </summary>
    public KEODKHFLAMFDCANJDHPPFJMFCOOFKJGJGGPH(IServiceProvider serviceProvider, JMOEGFJIFCPLJPNAEBMPECKGMHFOKLBJEMNC context, IKCDGDIMLMOIKFMCDKFELCEJLAMBDKJIKIKA.MEAJEFFKALJLJLEGJGFMCNHIGIBFEAIMOOAN bypassHandler) : base(context)
    {
        EMCOIAAOLLLKDDBMMOFKEPJAHGDKGKCLKFPE.FJHLOBPLKFJJIDJNDEPEHEFBOMOHHCGIDANA.OAGLCDKBCBHMOJDCJOFJNKBIIIEIKMJPAMMD();
        this.serviceProvider = serviceProvider;
        // Parser, route manager and the exclusion set are fixed for the instance's lifetime; the
        // tunnel provider is resolved lazily through TunnelProvider.
        dnsParser = serviceProvider.GetRequiredService<GGJBHCAGKEFCHLGEIFMHACMAHCEPKALPHJAJ.FHDJDOKJANBGPIALENGPEKJFCICNCNHEMIPH>();
        syncRoot = new object();
        routeManager = serviceProvider.GetRequiredService<FJIHALLNIHMFDEEEIMELENJECFANAMCLBJKH.CFOJFFLOELKPKBHKDPIKICDDPNMDEIEPBJJL>();
        this.bypassHandler = bypassHandler;
        excludedAddresses = new FDEFJMKCIGGFCPKGACFBIFHECFNPECJIFFGB();
    }

    /// <inheritdoc/>
    internal override bool IsNetfilterModule => true;

    /// <summary>
    /// Gets the tunnel provider
    /// </summary>
    private LMPCHFNBJOPCAHBLONGLGACIOKJPOGKLGJDO.FFALKGHDCINOFNHEDDFBDILPIIDIEDFDHLEI TunnelProvider => tunnelProvider ??= serviceProvider.GetRequiredService<LMPCHFNBJOPCAHBLONGLGACIOKJPOGKLGJDO.FFALKGHDCINOFNHEDDFBDILPIIDIEDFDHLEI>();

    /// <inheritdoc/>
    public override void HBDJNKMOJMBFDOLIBLKNOFPEINJPEPLMPPFL(OperationalState state, LFNOFKEGAKDEOFJEKNKIOOONMEICHONONEHF.IFHPDLEKMDIJKCCGADAFHPNCFKEOCODCNFDO details)
    {
        // State is stored first because UpdateDomains and the subscribe override read it to decide
        // whether to act.
        operationalState = state;
        if (state != OperationalState.Running)
        {
            // Leaving Running removes exactly the DNS rule instances added earlier, then disables
            // the module, whatever the previous state was.
            if (dnsRules != null)
            {
                foreach (var rule in dnsRules)
                {
                    FilteringRules.Remove(rule);
                }
                dnsRules = null;
            }

            Disable();
        }
        else
        {
            var rules = FilteringRules;
            // DNS rules are rebuilt on each switch to Running from the tunnel adapter's current
            // addresses; with no adapter the list is empty.
            var created = CreateDnsRules();
            var added = created;
            dnsRules = created;
            rules.AddRange(added);
            // With no domains configured the module stays disabled; UpdateDomains enables it later
            // once a domain arrives.
            if (bypassDomains.Any())
            {
                Enable();
            }
        }
    }

    /// <summary>
    /// Updates the domains
    /// </summary>
    public void UpdateDomains(IEnumerable<string> domains)
    {
        // Null and empty names are dropped before syncing; the sync runs in every state, so the
        // domain map is ready before Running.
        SyncDomains(domains.Where(p => !string.IsNullOrEmpty(p)));

        if (operationalState != OperationalState.Running)
        {
            return;
        }

        // Only while Running does the domain count toggle the module: non-empty enables it if
        // needed, empty disables it.
        if (bypassDomains.Any())
        {
            if (!IsEnabled)
            {
                Enable();
            }
        }
        else
        {
            if (IsEnabled)
            {
                Disable();
            }
        }
    }

    /// <summary>
    /// Restores the routes of resolved addresses that are not on the primary interface
    /// </summary>
    internal void NIHKOIEOBJBBNEAHGBOIOGDBLHFANBFHCHPB()
    {
        if (this.IsEnabled)
        {
            // Every address resolved for any domain is passed to the static helper, which yields
            // pairs; a route is added again through the same route manager call that AddExclusion
            // uses when the pair's value differs from the primary interface.
            foreach (var route in FJIHALLNIHMFDEEEIMELENJECFANAMCLBJKH.DGCJOEIAPMOHPKHCBLOPFANMNOIFCBNKMPOG.MLCGFPNHDMOCKEADFPNJECLJEJKMGJGMENDP(bypassDomains.Values.SelectMany(p => p.IpAddresses.Values).ToList().Select(p => p.Address)))
            {
                if (route.Value != TunnelProvider.PrimaryNetworkInterface)
                {
                    routeManager.OMHMMELNEPFMJKIBAFJLEDCMJJJOALEPFNKN(route.Key);
                }
            }
        }
    }

    /// <summary>
    /// Subscribes to the UDP events
    /// </summary>
    protected override void JJLAAKEFOJABMNMFPOCFJPAADPJDEGJFEKJE()
    {
        // Subscribes only while Running, and the null check keeps the handler from being attached
        // twice.
        if (operationalState is OperationalState.Running)
        {
            if (udpEvents == null)
            {
                udpEvents = Context.UdpEvents as FFFPGFNBPBJMICKMCGFNDOLCOKBGHCIJAFMH.FEIBBDOILCLEDPCMCGIBCJMKOPOHNBCMKMEA;
                udpEvents.KHNNFKLAJFADEFFLDMEEPCEIAEHNIHLLJPMH(OnUdpPacketReceived);
            }
        }
    }

    /// <summary>
    /// Unsubscribes from the UDP events
    /// </summary>
    protected override void JOGJKPEIPOLGCKBPJFFOGHCCHKPIHDDNOJEL()
    {
        if (udpEvents != null)
        {
            // The handler is detached and the field cleared first, so a later subscribe attaches
            // it again.
            udpEvents.AGAMEGBHMCPEDBFJLPCMLNJOEGAKHLAPECMM(OnUdpPacketReceived);
            this.udpEvents = null;
        }
        // Entries stay in IpAddresses; RemoveExclusions clears their Filters, so the next DNS
        // answer for an address takes the empty-filters branch in ProcessDnsAnswer and rebuilds
        // its rules.
        lock (syncRoot)
        {
            foreach (FilteringRule rule in bypassDomains.Values.SelectMany(p => p.IpAddresses.Values).SelectMany(p => p.Filters))
            {
                FilteringRules.Remove(rule);
            }
            RemoveExclusions(bypassDomains.Values.SelectMany(p => p.IpAddresses.Values));
        }
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls no-ops; exclusions are removed only on explicit
        // disposal, not from a finalizer path.
        if (!disposed)
        {
            if (disposing)
            {
                RemoveExclusions(bypassDomains.Values.SelectMany(p => p.IpAddresses.Values));
            }
            base.Dispose(disposing);
            disposed = true;
        }
    }

    /// <summary>
    /// Occurs when a DNS response has been received
    /// </summary>
    private void OnUdpPacketReceived(object sender, ValueEventArgs<FFFPGFNBPBJMICKMCGFNDOLCOKBGHCIJAFMH.OMPGDGFCCHFGLCKKAABOPFKCDFLLLBNDHJCF> args)
    {
        // Cheap filters first: nothing configured, no packet, or a packet not sent from remote
        // port 53 is ignored before parsing.
        if (!this.bypassDomains.Any() || args.Value == null || args.Value.RemoteEndPoint.Port != 53)
        {
            return;
        }
        try
        {
            GGJBHCAGKEFCHLGEIFMHACMAHCEPKALPHJAJ.FHDJDOKJANBGPIALENGPEKJFCICNCNHEMIPH parser = this.dnsParser;
            ReadOnlyMemory<byte> data = args.Value.Data;
            foreach (IGrouping<string, IPAddress> group in parser.ONFDGKJJEOOENMPECONCLLONFAEILPJAOJNC(data.Span).Answers.GroupBy(p => p.Domain, p => p.Address, StringComparer.OrdinalIgnoreCase))
            {
                this.ProcessDnsAnswer(group.Key, group);
            }
        }
        catch (InvalidDataException)
        {
        }
    }

    /// <summary>
    /// Processes the DNS answer
    /// </summary>
    private void ProcessDnsAnswer(string domain, IEnumerable<IPAddress> addresses)
    {
        var upperDomain = domain.ToUpperInvariant();

        // Only the first entry whose pattern matches is used; ConcurrentDictionary enumeration
        // order is not guaranteed, so when several patterns match, which one wins is not fixed.
        APOAEEGMGMLHGKKGPOOJLIHKNFKKAHEIADNF entry = bypassDomains.FirstOrDefault(p => Regex.IsMatch(upperDomain, p.Value.RegexPattern)).Value;
        if (entry == null)
        {
            return;
        }

        var changed = false;
        // The lock serialises this with SyncDomains, unsubscribe and RemoveExclusions, which
        // change the same IpAddresses and Filters collections.
        lock (syncRoot)
        {
            foreach (IPAddress address in addresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetworkV6 && !LMPCHFNBJOPCAHBLONGLGACIOKJPOGKLGJDO.FOAJCLOAECLHKEMNLEJEBIKDCHHCDDPAMOFO.IPV6ENABLED)
                {
                    return;
                }
                // A known address has its timestamp refreshed and the domain recorded; rules are
                // rebuilt only when its Filters are empty, for example after unsubscribe cleared
                // them.
                if (entry.IpAddresses.TryGetValue(address, out HPMJDPCGDOJBAJMLLGODFBAANEJADJCJLKNC addressEntry))
                {
                    addressEntry.Updated = DateTime.UtcNow;
                    addressEntry.Domains.Add(upperDomain);
                    if (!addressEntry.Filters.Any())
                    {
                        var newRules = this.CreateExclusionRules(address, entry.Domain);
                        if (newRules != null)
                        {
                            foreach (var rule in newRules)
                            {
                                this.AddExclusion(address);
                                addressEntry.Filters.Add(rule);
                                this.FilteringRules.Add(rule);
                                changed = true;
                            }
                        }
                        else
                        {
                            // With no rules created, Updated is set to the minimum date; entries
                            // without filters are never picked by the expiry sweep below.
                            addressEntry.Updated = DateTime.MinValue;
                        }
                    }
                }
                else
                {
                    // A new address is stored before rules are built, so a null result still
                    // leaves an entry that a later answer can complete.
                    entry.IpAddresses.Add(address, addressEntry = new HPMJDPCGDOJBAJMLLGODFBAANEJADJCJLKNC(address));
                    addressEntry.Domains.Add(upperDomain);
                    var newRules = this.CreateExclusionRules(address, entry.Domain);
                    if (newRules != null)
                    {
                        // An empty rule list is not null, so the exclusion is still added and
                        // Updated set, but changed stays false.
                        this.AddExclusion(address);
                        foreach (var rule in newRules)
                        {
                            addressEntry.Filters.Add(rule);
                            this.FilteringRules.Add(rule);
                            changed = true;
                        }
                        addressEntry.Updated = DateTime.UtcNow;
                    }
                    else
                    {
                        addressEntry.Updated = DateTime.MinValue;
                    }
                }
            }

            // Only this domain's addresses are swept; an address counts as expired only when
            // IsExpired is true and it still owns rules.
            var expired = entry.IpAddresses.Values.Where(p => p.IsExpired && p.Filters.Any()).ToList();
            foreach (var item in expired)
            {
                foreach (var rule in item.Filters)
                {
                    this.FilteringRules.Remove(rule);
                }
                entry.IpAddresses.Remove(item.Address);
                changed = true;
            }
            // RemoveExclusions runs after the entries leave IpAddresses; it also clears their
            // Filters.
            RemoveExclusions(expired);

            if (changed)
            {
                // The base-class call is made only when a rule was added or removed during this
                // answer.
                this.CEOOPLIBOKJPOMMIGLNAKEDIPPOOFJKBCCAO();
            }
        }
    }

    /// <summary>
    /// Adds an exclusion route for the specified address
    /// </summary>
    private void AddExclusion(IPAddress address)
    {
        // When the HOFIDJPFLCLPLAFKLNCJFIEBJIMIEHKOKDIJ test on excludedAddresses is true, the
        // handler and route calls are skipped.
        if (excludedAddresses.HOFIDJPFLCLPLAFKLNCJFIEBJIMIEHKOKDIJ(address))
        {
            return;
        }
        try
        {
            // The address is recorded only after both calls succeed; any exception is swallowed,
            // so a failed address is tried again on the next answer.
            bypassHandler.CKFGOAKDNONKFGCNDNBCDHDJOBJDAPBEOGPK(address);
            routeManager.OMHMMELNEPFMJKIBAFJLEDCMJJJOALEPFNKN(address);
            excludedAddresses.IONDIDBIAEPBJCOJHDOHBBFCMGIGJHMHGNHF(address);
        }
        catch { }
    }

    /// <summary>
    /// Generates the filtering rules for the address and domain
    /// </summary>
    private IEnumerable<FilteringRule> CreateExclusionRules(IPAddress address, string domain)
    {
        // Null, not an empty list, signals that no rules can be built while the tunnel interface
        // equals this static value; callers then set Updated to the minimum date.
        if (TunnelProvider.TunnelNetworkInterface == FJIHALLNIHMFDEEEIMELENJECFANAMCLBJKH.ALDDOMJDOEEOAHCGNGBOEFNOOPJNIIMCAOEB.KOKEBBALMIAKKDPGMLAMCCAOKPLMHIAFMMGD)
        {
            return null;
        }
        var rules = new List<FilteringRule>();

        FJIHALLNIHMFDEEEIMELENJECFANAMCLBJKH.ALDDOMJDOEEOAHCGNGBOEFNOOPJNIIMCAOEB networkInterface = TunnelProvider.PrimaryNetworkInterface;
        System.Net.NetworkInformation.NetworkInterface adapter;
        // One rule per primary-adapter address of the resolved address's family, skipping those
        // for which the PLKPF predicate is true; e.g. an IPv4 answer with one IPv4 and one IPv6
        // local address yields one rule.
        if (FJIHALLNIHMFDEEEIMELENJECFANAMCLBJKH.AHLCJEGKBHJOLEDMGNHDOMJKDPGBDOPHDMJF.IMGIGNHDPLNEKBJEDFEMIDNCDKDGOEBBCPCF(networkInterface, out adapter))
        {
            foreach (IPAddress localAddress in KBNOOCBMILALEHHNELFLBICMKKJMKJOOBEMP.EMAHOMJPABIHEANPKEFMMKLPMBGHMNMEEEGO.LHLMGMMNCBJGBFLCDLGIADGDKFIBBDFGBNDI(adapter).Where(p => !KBNOOCBMILALEHHNELFLBICMKKJMKJOOBEMP.BHFPNKMEHJNLNAJPKCPOHLLEOAMDHGOCFMMO.PLKPFCJJOHOJGCBIOADAKNEKCNPMAHEJKNKI(p)).Select(p => p.Address).Where(x => x.AddressFamily == address.AddressFamily).ToArray())
            {
                // Each rule takes the local address, then the resolved address, the family, the
                // Permit action and 1000.
                rules.Add(this.Context.BGHEHFPGHKIAOFGLBMPDLOMIDEAAFPGKJKGH(

                    PJFNAPHNANFGJJMBLNKBIOPFNGEKFGOOGGPB.KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(15872),

                    string.Format(PJFNAPHNANFGJJMBLNKBIOPFNGEKFGOOGGPB.KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(15930), address, domain, networkInterface.Index, localAddress)

                )
                .DJJDDDFGNBFEDDLPMODABCCPFGNJHHMPAHDM(localAddress)
                .MMGNODHKMDCNCKJNGCGJLOMDFLLNINCOBPLI(address)
                .KAAFIAMLJNCFOMJOPBEODFALFOEJINMKBCIO(address.AddressFamily)
                .KBAACFPNIAJJILJKNFOEMJIILEFNBCDEAEPA(HGCIPPEHIPGNFCAICCJFFEHCMHIMPAMCPABB.JNGOJENIDNGEEIEGNLGJMFECNFJJNNCKBEJH.Permit)
                .ICGMMBOHOIOGPODFBKPEGBJMAMJHECKNOPHD(1000));
            }
        }

        // The same pass over the tunnel adapter builds rules with the Block action and 500, again
        // one per address of matching family.
        networkInterface = TunnelProvider.TunnelNetworkInterface;
        if (FJIHALLNIHMFDEEEIMELENJECFANAMCLBJKH.AHLCJEGKBHJOLEDMGNHDOMJKDPGBDOPHDMJF.IMGIGNHDPLNEKBJEDFEMIDNCDKDGOEBBCPCF(networkInterface, out adapter))
        {
            foreach (var tunnelAddress in KBNOOCBMILALEHHNELFLBICMKKJMKJOOBEMP.EMAHOMJPABIHEANPKEFMMKLPMBGHMNMEEEGO.LHLMGMMNCBJGBFLCDLGIADGDKFIBBDFGBNDI(adapter).Where(p => !KBNOOCBMILALEHHNELFLBICMKKJMKJOOBEMP.BHFPNKMEHJNLNAJPKCPOHLLEOAMDHGOCFMMO.PLKPFCJJOHOJGCBIOADAKNEKCNPMAHEJKNKI(p)).Select(p => p.Address).Where(x => x.AddressFamily == address.AddressFamily).ToArray())
            {
                rules.Add(this.Context.BGHEHFPGHKIAOFGLBMPDLOMIDEAAFPGKJKGH(

                    PJFNAPHNANFGJJMBLNKBIOPFNGEKFGOOGGPB.KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(15872),

                    string.Format(PJFNAPHNANFGJJMBLNKBIOPFNGEKFGOOGGPB.KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(16052), address, networkInterface.Index, tunnelAddress)

                )
                .DJJDDDFGNBFEDDLPMODABCCPFGNJHHMPAHDM(tunnelAddress)
                .MMGNODHKMDCNCKJNGCGJLOMDFLLNINCOBPLI(address)
                .KAAFIAMLJNCFOMJOPBEODFALFOEJINMKBCIO(address.AddressFamily)
                .KBAACFPNIAJJILJKNFOEMJIILEFNBCDEAEPA(HGCIPPEHIPGNFCAICCJFFEHCMHIMPAMCPABB.JNGOJENIDNGEEIEGNLGJMFECNFJJNNCKBEJH.Block)
                .ICGMMBOHOIOGPODFBKPEGBJMAMJHECKNOPHD(500));
            }
        }
        // Both passes may find no adapter, giving an empty list that callers treat as success.
        return rules;
    }

    /// <summary>
    /// Returns a list of rules for inbound DNS traffic on the tunnel interface
    /// </summary>
    private List<FilteringRule> CreateDnsRules()
    {
        var rules = new List<FilteringRule>();

        NetworkInterface adapter;
        // Without a resolvable tunnel adapter no DNS rules are built and an empty list is
        // returned.
        if (FJIHALLNIHMFDEEEIMELENJECFANAMCLBJKH.AHLCJEGKBHJOLEDMGNHDOMJKDPGBDOPHDMJF.IMGIGNHDPLNEKBJEDFEMIDNCDKDGOEBBCPCF(TunnelProvider.TunnelNetworkInterface, out adapter) && adapter != null)
        {
            foreach (IPAddress localAddress in KBNOOCBMILALEHHNELFLBICMKKJMKJOOBEMP.EMAHOMJPABIHEANPKEFMMKLPMBGHMNMEEEGO.LHLMGMMNCBJGBFLCDLGIADGDKFIBBDFGBNDI(adapter).Where(p => !KBNOOCBMILALEHHNELFLBICMKKJMKJOOBEMP.BHFPNKMEHJNLNAJPKCPOHLLEOAMDHGOCFMMO.PLKPFCJJOHOJGCBIOADAKNEKCNPMAHEJKNKI(p)).Select(p => p.Address))
            {
                // One rule per tunnel address of any family, using the Inspect action, UDP, 53,
                // direction In, that address and 1000.
                rules.Add(this.Context.BGHEHFPGHKIAOFGLBMPDLOMIDEAAFPGKJKGH(

                    PJFNAPHNANFGJJMBLNKBIOPFNGEKFGOOGGPB.KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(15872),

                    string.Format(PJFNAPHNANFGJJMBLNKBIOPFNGEKFGOOGGPB.KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(16140), localAddress.AddressFamily)

                )
                .KBAACFPNIAJJILJKNFOEMJIILEFNBCDEAEPA(HGCIPPEHIPGNFCAICCJFFEHCMHIMPAMCPABB.JNGOJENIDNGEEIEGNLGJMFECNFJJNNCKBEJH.Inspect)
                .MHEBMNOBNIBLDPKKCCHDDDFENEAMOKIMGDGD(ProtocolType.Udp)
                .NEOKGCCDHCLMGLAELAOPHPACGCHMMJIKIJOJ(53)
                .LKEGDDAAJFBMOGOJMDNEGGFHIEOAGGJPJBGG(FilteringRuleDirection.In)
                .KAAFIAMLJNCFOMJOPBEODFALFOEJINMKBCIO(localAddress.AddressFamily)
                .DJJDDDFGNBFEDDLPMODABCCPFGNJHHMPAHDM(localAddress)
                .ICGMMBOHOIOGPODFBKPEGBJMAMJHECKNOPHD(1000));
            }
        }

        return rules;
    }

    /// <summary>
    /// Synchronizes the bypass domains with the given collection
    /// </summary>
    private void SyncDomains(IEnumerable<string> domains)
    {
        // The system DNS resolver cache is flushed on every sync, even when the domain set is
        // unchanged.
        UnsafeNativeMethods.DnsFlushResolverCache();
        // Names are upper-cased to match the stored keys; e.g. existing {A.COM, B.COM} and input
        // {b.com, c.com} remove A.COM and add C.COM.
        domains = domains.Select(p => p.ToUpperInvariant());
        var existing = bypassDomains.Keys.ToArray();

        // Deferred query; it is evaluated here and again below against the same existing snapshot,
        // so both give the same keys.
        var removed = existing.Except(domains);
        lock (syncRoot)
        {
            foreach (var key in removed)
            {
                // A removed domain gives up all its address rules and exclusions under the lock,
                // so the packet handler cannot add to it halfway through.
                APOAEEGMGMLHGKKGPOOJLIHKNFKKAHEIADNF domainEntry = bypassDomains[key];
                bypassDomains.TryRemove(key, out _);
                foreach (FilteringRule rule in domainEntry.IpAddresses.Values.SelectMany(p => p.Filters))
                {
                    FilteringRules.Remove(rule);
                }
                RemoveExclusions(domainEntry.IpAddresses.Values);
            }
        }

        foreach (var added in domains.Except(existing))
        {
            // New entries start with no addresses; they gain some only when matching DNS answers
            // arrive.
            bypassDomains.TryAdd(added, new APOAEEGMGMLHGKKGPOOJLIHKNFKKAHEIADNF(added));
        }

        // The base-class call follows only removals; new domains have no rules yet.
        if (removed.Any())
        {
            this.CEOOPLIBOKJPOMMIGLNAKEDIPPOOFJKBCCAO();
        }
    }

    /// <summary>
    /// Removes all of the given addresses from exclusion routes
    /// </summary>
    private void RemoveExclusions(IEnumerable<HPMJDPCGDOJBAJMLLGODFBAANEJADJCJLKNC> entries)
    {
        // Monitor locks are reentrant, so callers already holding syncRoot can call this without
        // deadlock.
        lock (this.syncRoot)
        {
            foreach (var entry in entries)
            {
                // Each entry is undone in its own try, so one failure does not stop the rest; a
                // throw skips the remaining steps for that entry, including clearing its Filters.
                try
                {
                    bypassHandler.IIICEKCICGLMHFHNEHNANAJNBPHKKKGGKABB(entry.Address);
                    routeManager.KHIAKNCMLLABMFJIAMCNNAIKJBOMJPDPIAKO(entry.Address);
                    excludedAddresses.AKNEPOIJGFJJDFCFFMBGKNGCNDGIDBDPJADB(entry.Address);
                    entry.Filters.Clear();
                }
                catch { }
            }
        }
    }
}
