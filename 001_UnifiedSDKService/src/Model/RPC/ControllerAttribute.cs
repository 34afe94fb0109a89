using System;

namespace UnifiedSDK.Service.Model.RPC;

/// <summary>
/// Declares that class is a Controller class and collects controller methods.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
internal sealed class ControllerAttribute : Attribute
{
	/// <summary>
	/// With no alias, the registering code derives the name from the class name.
	/// </summary>
	public ControllerAttribute() : this(alias: null)
	{
	}

	/// <summary>
	/// A null or empty alias falls back to the class name with "Controller" removed.
	/// </summary>
	public ControllerAttribute(string? alias)
	{
		Alias = alias;
	}

	/// <summary>
	/// Gets an alias of Controller.
	/// </summary>
	public string? Alias { get; private set; }
}
