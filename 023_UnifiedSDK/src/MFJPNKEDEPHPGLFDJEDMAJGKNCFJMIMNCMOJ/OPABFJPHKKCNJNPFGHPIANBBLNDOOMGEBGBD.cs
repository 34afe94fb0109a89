/*
 * Keeps a list of process names and turns it into per-process filtering and binding rules,
 * registering each name with the injected process filter while the module is enabled.
 * UpdateProcesses swaps the list: it unregisters the old names, registers the new ones, rebuilds
 * both rule sets and, if the last reported state was Running, enables or disables the module. The
 * state callback records that state, which UpdateProcesses reads later. The two protected
 * overrides register or unregister the whole current list with the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using PJFNAPHNANFGJJMBLNKBIOPFNGEKFGOOGGPB;
using LMPCHFNBJOPCAHBLONGLGACIOKJPOGKLGJDO;
using KBNOOCBMILALEHHNELFLBICMKKJMKJOOBEMP;
using MEAJEFFKALJLJLEGJGFMCNHIGIBFEAIMOOAN = IKCDGDIMLMOIKFMCDKFELCEJLAMBDKJIKIKA.MEAJEFFKALJLJLEGJGFMCNHIGIBFEAIMOOAN;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using UnifiedSDK.Core.Model.Enums;

namespace MFJPNKEDEPHPGLFDJEDMAJGKNCFJMIMNCMOJ {
    internal sealed class OPABFJPHKKCNJNPFGHPIANBBLNDOOMGEBGBD : HJMIAHPJFCMFBOHFCBLOCPHEDHGJJEAOLJHK, UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules.IBypassProcessesModule {
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Holds only non-empty names. It is the single source for both rule sets and for filter
        /// registration.
        /// </summary>
        private readonly List<string> _processes;
        private readonly MEAJEFFKALJLJLEGJGFMCNHIGIBFEAIMOOAN _processFilter;
        /// <summary>
        /// Written only by the state callback. UpdateProcesses reads it to decide whether a list
        /// change should enable or disable the module straight away.
        /// </summary>
        private OperationalState _operationalState;

        public OPABFJPHKKCNJNPFGHPIANBBLNDOOMGEBGBD(
            IServiceProvider                                          serviceProvider,
            JMOEGFJIFCPLJPNAEBMPECKGMHFOKLBJEMNC                      moduleContext,
            MEAJEFFKALJLJLEGJGFMCNHIGIBFEAIMOOAN                        processFilter
        ) : base(moduleContext)
        {
            _processFilter     = processFilter;
            _serviceProvider   = serviceProvider;
            _processes         = new List<string>();
        }

        internal override bool IsNetfilterModule => true;

        public override void HBDJNKMOJMBFDOLIBLKNOFPEINJPEPLMPPFL(
            OperationalState                                          state,
            LFNOFKEGAKDEOFJEKNKIOOONMEICHONONEHF.IFHPDLEKMDIJKCCGADAFHPNCFKEOCODCNFDO info
        ) {
            _operationalState = state;

            // When Running starts with an empty list, neither Enable nor Disable is called, so the
            // module stays as it was.
            if (state == OperationalState.Running)
            {
                if (_processes.Any()
                ) {
                    Enable();
                }
            }
            else
            {
                Disable();
            }
        }

        public void UpdateProcesses(
            IEnumerable<string>                                       processes
        ) {
            // This is a deferred query, so null and empty names are dropped whenever it is
            // enumerated: at AddRange and again at the Any and First checks below.
            processes = processes.Where(p => !string.IsNullOrEmpty(p));

            // The old names must be passed to the filter before the list is cleared. After Clear
            // they are no longer known, and the filter would keep names that are no longer listed.
            if (IsEnabled) {
                foreach (var item in _processes) {
                    _processFilter.JHLDKNGPBLPENLPIJGLFFCECNPGGMDBJLCIB(item);
                }
            }

            _processes.Clear();
            // With input ["a", "", "b"], the list becomes ["a", "b"]. While enabled, the filter
            // sees the old names through the outgoing call and "a" and "b" through the incoming
            // call.
            _processes.AddRange(processes);

            if (IsEnabled) {
                foreach (var item in _processes) {
                    _processFilter.DODDALHJJDPBADMLIEDCBGBAGIENBMJPKMIF(item);
                }
            }

            UpdateFilteringRules();
            UpdateBindingRules();
            CEOOPLIBOKJPOMMIGLNAKEDIPPOOFJKBCCAO();

            // 热更新
            if (_operationalState == OperationalState.Running)
            {
                // Because the empty names were filtered out, this enables the module whenever at
                // least one name remains. An all-empty or empty input disables it.
                if (processes.Any() && !string.IsNullOrEmpty(processes.First()))
                {
                    Enable();
                }
                else
                {
                    Disable();
                }
            }
        }

        /// <summary>
        /// Uses the same filter call that UpdateProcesses applies to incoming names. It then calls
        /// the same follow-up method that UpdateProcesses calls after rebuilding the rules.
        /// </summary>
        protected override void JJLAAKEFOJABMNMFPOCFJPAADPJDEGJFEKJE() {
            foreach (var item in _processes) {
                _processFilter.DODDALHJJDPBADMLIEDCBGBAGIENBMJPKMIF(item);
            }

            CEOOPLIBOKJPOMMIGLNAKEDIPPOOFJKBCCAO();
        }

        /// <summary>
        /// Mirrors the method above, passing every current name to the call that UpdateProcesses
        /// applies to outgoing names.
        /// </summary>
        protected override void JOGJKPEIPOLGCKBPJFFOGHCCHKPIHDDNOJEL() {
            foreach (var item in _processes) {
                _processFilter.JHLDKNGPBLPENLPIJGLFFCECNPGGMDBJLCIB(item);
            }
        }

        private void UpdateFilteringRules() {
            // Replaces the set rather than merging, which gives exactly one rule per current
            // process name.
            FilteringRules.Clear();
            FilteringRules.AddRange(
                _processes.Select(
                    CreateFilteringRule
                )
            );
        }

        private void UpdateBindingRules() {
            // GetRequiredService throws if no service of that type is registered, so that
            // dependency must be in the container.
            var primaryInterface = _serviceProvider
                .GetRequiredService<FFALKGHDCINOFNHEDDFBDILPIIDIEDFDHLEI>()
                .PrimaryNetworkInterface;

            if (!FJIHALLNIHMFDEEEIMELENJECFANAMCLBJKH.AHLCJEGKBHJOLEDMGNHDOMJKDPGBDOPHDMJF.IMGIGNHDPLNEKBJEDFEMIDNCDKDGOEBBCPCF(
                    primaryInterface,
                    out NetworkInterface networkInterface
                )
            ) {
                // If the primary interface cannot be resolved, no binding rules remain. Filtering
                // rules are left untouched.
                BindingRules.Clear();
                return;
            }

            // The addresses matched by the excluding predicate are dropped before either address
            // family is chosen.
            var addresses = EMAHOMJPABIHEANPKEFMMKLPMBGHMNMEEEGO
                .LHLMGMMNCBJGBFLCDLGIADGDKFIBBDFGBNDI(networkInterface)
                .Where(
                    x => !BHFPNKMEHJNLNAJPKCPOHLLEOAMDHGOCFMMO.PLKPFCJJOHOJGCBIOADAKNEKCNPMAHEJKNKI(x)
                )
                .Select(
                    x => x.Address
                )
                .ToArray();

            var ipv4Address = addresses
                .FirstOrDefault(
                    x => BHFPNKMEHJNLNAJPKCPOHLLEOAMDHGOCFMMO.ENFLNBJAPCPKFMGPLPBFIANIJPJCHFJNJMFO(x)
                );

            // When the IPv6 flag is off, ipv6Address stays null and no IPv6 rules are produced.
            var ipv6Address = FOAJCLOAECLHKEMNLEJEBIKDCHHCDDPAMOFO.IPV6ENABLED
                ? addresses.FirstOrDefault(
                    x => BHFPNKMEHJNLNAJPKCPOHLLEOAMDHGOCFMMO.JPBJIMMGKNNOHPNDEKILINDMNHJGKDJHPODI(x)
                )
                : null;

            BindingRules.Clear();
            // AddRange enumerates the local iterator right away, so it reads ipv4Address,
            // ipv6Address and _processes as they are at this point.
            BindingRules.AddRange(CreateBindingRules());
            // Yields IPv4 rules first, then IPv6 rules. For example, with three processes and both
            // addresses found, it yields six rules: three IPv4 followed by three IPv6. A missing
            // address skips its whole family.
            IEnumerable<BindingRule> CreateBindingRules() {
                if (ipv4Address != null) {
                    foreach (var item in _processes.Select(CreateIpv4BindingRule)) {
                        yield return item;
                    }
                }
                if (FOAJCLOAECLHKEMNLEJEBIKDCHHCDDPAMOFO.IPV6ENABLED && ipv6Address != null) {
                    foreach (var item in _processes.Select(CreateIpv6BindingRule)) {
                        yield return item;
                    }
                }
                // Builds a Deny rule for one process, restricted to InterNetwork and the chosen
                // IPv4 address. The first argument is the same keyed value that the filtering
                // rules use.
                BindingRule CreateIpv4BindingRule(
                    string                                    processName
                ) {
                    return Context.KDBHMDBDENECONKNJGJLDCBDJPAOAEOOBFFC(KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(0x3F66))
                        .FEDMNGOIDKHGNFHFIKMHCAECEJINCPAEIPAO(processName)
                        .KAAFIAMLJNCFOMJOPBEODFALFOEJINMKBCIO(AddressFamily.InterNetwork)
                        .NDLNBGEMKJCFJMEIPABCMCJJBOLKGGMKKKCF(ipv4Address)
                        .KBAACFPNIAJJILJKNFOEMJIILEFNBCDEAEPA(HGCIPPEHIPGNFCAICCJFFEHCMHIMPAMCPABB.JNGOJENIDNGEEIEGNLGJMFECNFJJNNCKBEJH.Deny)
                        .ICGMMBOHOIOGPODFBKPEGBJMAMJHECKNOPHD();
                }
                // The same as the IPv4 builder, but with InterNetworkV6 and the IPv6 address.
                BindingRule CreateIpv6BindingRule(
                    string                                    processName
                ) {
                    return Context.KDBHMDBDENECONKNJGJLDCBDJPAOAEOOBFFC(KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(0x3F66))
                        .FEDMNGOIDKHGNFHFIKMHCAECEJINCPAEIPAO(processName)
                        .KAAFIAMLJNCFOMJOPBEODFALFOEJINMKBCIO(AddressFamily.InterNetworkV6)
                        .NDLNBGEMKJCFJMEIPABCMCJJBOLKGGMKKKCF(ipv6Address)
                        .KBAACFPNIAJJILJKNFOEMJIILEFNBCDEAEPA(HGCIPPEHIPGNFCAICCJFFEHCMHIMPAMCPABB.JNGOJENIDNGEEIEGNLGJMFECNFJJNNCKBEJH.Deny)
                        .ICGMMBOHOIOGPODFBKPEGBJMAMJHECKNOPHD();
                }
            }
        }

        /// <summary>
        /// Unlike the binding rules, this rule has no address or family. Its second argument joins
        /// a keyed prefix with the process name, and the final build call takes 1000.
        /// </summary>
        private FilteringRule CreateFilteringRule(
            string                                   processName
        ) {
            return Context.BGHEHFPGHKIAOFGLBMPDLOMIDEAAFPGKJKGH(KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(0x3F66),
                         KIGPJHNHADBGLBKHJAIAOEPOHMBIIOGDCOIM.MLGCLGOCKDAOFNJCMHMFNMCEBDBOMJOMNGNK(0x3FA4) + processName)
                     .FEDMNGOIDKHGNFHFIKMHCAECEJINCPAEIPAO(processName)
                     .KBAACFPNIAJJILJKNFOEMJIILEFNBCDEAEPA(HGCIPPEHIPGNFCAICCJFFEHCMHIMPAMCPABB.JNGOJENIDNGEEIEGNLGJMFECNFJJNNCKBEJH.Deny)
                     .ICGMMBOHOIOGPODFBKPEGBJMAMJHECKNOPHD(1000);
        }
    }
}
