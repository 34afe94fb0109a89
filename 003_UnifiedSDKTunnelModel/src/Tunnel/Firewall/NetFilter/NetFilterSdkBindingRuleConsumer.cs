/*
 * Forwards binding rules to NetFilterSdkService after expanding each into native NF_BINDING_RULE
 * entries, and remembers the last rule set so it can be reapplied. Enabled starts true. Disable
 * deletes the SDK's binding rules, and Enable replays the cached set when the service is loaded
 * and the cache is non-empty. Consume and Clear are serialised by one lock. Enable and Disable
 * change the flag outside that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
    internal sealed class NetFilterSdkBindingRuleConsumer : IBindingRuleConsumer
    {
        private readonly NetFilterSdkService netFilterSdkService;
        private readonly IBindingRuleConverter<NF_BINDING_RULE> ruleConverter;
        private readonly ILogger<NetFilterSdkBindingRuleConsumer> logger;
        /// <summary>
        /// Holds the enumerable exactly as passed to Consume, not a snapshot, so a replay from
        /// Enable enumerates it again.
        /// </summary>
        private IEnumerable<BindingRule>? cache;
        private readonly object lockObject = new();

        public bool Enabled { get; private set; } = true;

        public NetFilterSdkBindingRuleConsumer(NetFilterSdkService netFilterSdkService, IBindingRuleConverter<NF_BINDING_RULE> ruleConverter, ILogger<NetFilterSdkBindingRuleConsumer> logger)
        {
            this.netFilterSdkService = netFilterSdkService;
            this.ruleConverter = ruleConverter;
            this.logger = logger;
        }

        /// <summary>
        /// Only a transition from disabled does anything. Rules received while disabled were cached
        /// by Consume and are pushed here.
        /// </summary>
        public void Enable()
        {
            if (!Enabled)
            {
                Enabled = true;
                if (netFilterSdkService.IsLoaded && cache != null && cache.Any())
                {
                    Consume(cache);
                }
            }
        }

        public void Disable()
        {
            if (Enabled)
            {
                Enabled = false;
                Clear();
            }
        }

        public void Consume(IEnumerable<BindingRule> rules)
        {
            lock (lockObject)
            {
                if (Enabled)
                {
                    // One rule can become several native entries, one per local port. With 2 rules
                    // of 3 ports each, the log says "Register 6" but lists the 2 source rules.
                    var bindingRules = rules.SelectMany(ruleConverter.Convert).ToArray();

                    var sb = new StringBuilder();
                    sb.AppendLine(FormattableString.Invariant($"Register {bindingRules.Length} Binding rules:"));
                    foreach (var bindingRule in rules)
                    {
                        sb.Append('\t');
                        sb.AppendLine(bindingRule.ToString());
                    }
                    logger.LogDebug(sb.ToString());
                    netFilterSdkService.SetBindingRules(bindingRules);
                    cache = rules;
                }
                else
                {
                    // The cache is still updated while disabled, so Enable applies the latest set
                    // rather than an older one.
                    cache = rules;
                }
            }
        }

        /// <summary>
        /// Deletes from the SDK only when it is loaded, and leaves the cache intact for a later
        /// Enable.
        /// </summary>
        public void Clear()
        {
            lock (lockObject)
            {
                if (netFilterSdkService.IsLoaded)
                {
                    logger.LogDebug("Delete all netfilter Binding rules.");
                    netFilterSdkService.DeleteBindingRules();
                }
            }
        }
    }
}
