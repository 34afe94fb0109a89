/*
 * Each call creates a new builder and passes the arguments through unchanged: a BindingRuleBuilder
 * through its constructor, and a FilteringRuleBuilder through its static Create method.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules;

internal sealed class DefaultRuleBuilderFactory : IFilteringRuleBuilderFactory, IBindingRuleBuilderFactory
{
	#region IBindingRuleBuilderFactory

	public IBindingRuleBuilder CreateBindingRule(string source)
	{
		return new Rules.BindingRuleBuilder(source);
	}

	#endregion

	#region IFilteringRuleBuilderFactory

	public IFilteringRuleBuilder CreateFilteringRule(string source, string description)
	{
		return Rules.FilteringRuleBuilder.Create(source, description);
	}

	#endregion
}
