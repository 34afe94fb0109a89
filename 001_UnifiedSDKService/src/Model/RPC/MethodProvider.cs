using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using Newtonsoft.Json.Linq;

using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Service.Model.RPC.Controllers;

namespace UnifiedSDK.Service.Model.RPC;

/// <summary>
/// Binds the request object of one procedure from XML or JSON and invokes the procedure.
/// </summary>
internal class MethodProvider
{
	/// <summary>
	/// The procedure's single parameter type, or null for a procedure without parameters.
	/// </summary>
	private Type? parameterType;
	private XmlSerializer? xmlSerializer;

	/// <summary>
	/// Gets the procedure method.
	/// </summary>
	public MethodInfo Method { get; private set; } = null!;

	/// <summary>
	/// Initialize <see cref="MethodProvider"/> through the pattern 'method chaining'.
	/// </summary>
	public MethodProvider Initialize(MethodInfo method)
	{
		Method = method;
		parameterType = method.GetParameters().SingleOrDefault()?.ParameterType;
		return this;
	}

	internal object Execute(string ctrlName, string procName, IController controller, XmlElement procNode)
	{
		object? parameter = null;
		if (parameterType != null)
		{
			// The procedure element is the request's root: its name and the request namespace are
			// read in place of the type's own XmlRoot.
			xmlSerializer ??= new XmlSerializer(parameterType, null, [], new XmlRootAttribute(procNode.LocalName) { Namespace = procNode.NamespaceURI }, procNode.NamespaceURI);
			using var reader = new XmlNodeReader(procNode);
			parameter = xmlSerializer.Deserialize(reader);
		}

		return Invoke(controller, parameter);
	}

	internal object Execute(string ctrlName, string procName, IController controller, JObject request)
	{
		object? parameter = null;
		if (parameterType != null)
		{
			// An array runs the procedure once per element, as the XML path does for repeated
			// elements; each answer goes to the response's list.
			if (request[ctrlName]![procName] is JArray items)
			{
				return items.Select(item => (MethodResponse)controller.Execute(
					Method.ReturnType,
					() => Invoke(controller, JsonHelper.DeserializeObject(item, parameterType)))).ToList();
			}

			parameter = JsonHelper.DeserializeObject(request[ctrlName]![procName]!, parameterType);
		}

		return Invoke(controller, parameter);
	}

	private object Invoke(IController controller, object? parameter)
	{
		object?[] args = parameterType == null ? [] : [parameter];
		// Not wrapped in TargetInvocationException, so the callers' handlers see the procedure's own
		// exception.
		return Method.Invoke(controller, BindingFlags.DoNotWrapExceptions, null, args, null)!;
	}
}
