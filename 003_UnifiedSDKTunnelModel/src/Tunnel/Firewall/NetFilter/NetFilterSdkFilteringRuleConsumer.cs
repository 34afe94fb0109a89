/*
 * Pushes firewall filtering rules into the NetFilter service, with a switch to turn this on and
 * off. While disabled, Consume only remembers the latest rule set. Enable replays it once the
 * service is loaded. Consume and Clear share a lock so that a registration and a deletion do not
 * interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
  internal sealed class NetFilterSdkFilteringRuleConsumer : IFilteringRuleConsumer
  {
    private readonly NetFilterSdkService netFilterSdkService;
    private readonly IFilteringRuleConverter<NF_RULE_EX> ruleConverter;
    private readonly ILogger<NetFilterSdkFilteringRuleConsumer> logger;
    private readonly object lockObject = new();

    /// <summary>
    /// Holds the last rules received while disabled. It is reset to null after a successful push,
    /// so Enable replays nothing twice.
    /// </summary>
    private IEnumerable<FilteringRule>? cache = null;

    public bool Enabled { get; private set; } = true;

    public NetFilterSdkFilteringRuleConsumer(
      NetFilterSdkService netFilterSdkService,
      IFilteringRuleConverter<NF_RULE_EX> ruleConverter,
      ILogger<NetFilterSdkFilteringRuleConsumer> logger) =>
      (this.netFilterSdkService, this.ruleConverter, this.logger) = (netFilterSdkService, ruleConverter, logger);

    public void Enable()
    {
      if (!Enabled)
      {
        Enabled = true;
        // Nothing is replayed if the driver is not loaded yet or the cached set is empty. The
        // cache is still kept in that case.
        if (netFilterSdkService.IsLoaded &&
            cache is not null &&
            cache.Any())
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
        // Native rules are deleted at once, but the cache is not touched, so a later Enable
        // replays only rules consumed after this point.
        Clear();
      }
    }

    public void Consume(IEnumerable<FilteringRule> rules)
    {
      lock (lockObject)
      {
        if (Enabled)
        {
          // Higher Weight comes first, and each rule may expand to several native entries. For
          // example, a rule with 2 local and 3 remote ports yields 6 entries, so the logged count
          // can exceed the number of rules.
          var nativeRuleArray = rules.OrderByDescending(p => p.Weight).SelectMany(x => ruleConverter.Convert(x)).ToArray();
          var stringBuilder = new StringBuilder();
          stringBuilder.AppendLine($"Register {nativeRuleArray.Length} Filtering rules:");
          foreach (var rule in rules.OrderByDescending(p => p.Weight))
          {
            stringBuilder.Append('\t');
            stringBuilder.AppendLine(rule.ToString());
          }
          logger.LogDebug(stringBuilder.ToString());
          netFilterSdkService.SetFilteringRules(nativeRuleArray);
          cache = null;
        }
        else
        {
          // The enumerable reference is stored as given, so a deferred query is evaluated again
          // when Enable replays it.
          cache = rules;
        }
      }
    }

    public void Clear()
    {
      lock (lockObject)
      {
        if (netFilterSdkService.IsLoaded)
        {
          logger.LogDebug("Delete all netfilter Filtering rules.");
          netFilterSdkService.DeleteFilteringRules();
        }
      }
    }
  }
}
