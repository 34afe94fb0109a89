using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

using Microsoft.Extensions.DependencyInjection;

using UnifiedSDK.Core.RPC;
using UnifiedSDK.Service.Model.RPC.Controllers;
using UnifiedSDK.Tunnel.Model.Exceptions;

using ArgumentException = System.ArgumentException;
using NotSupportedException = System.NotSupportedException;

namespace UnifiedSDK.Service.Model.RPC;

/// <summary>
/// A factory and cache of methods with the <see cref="ProcedureAttribute"/> annotation.
/// </summary>
internal class ControllerMethodsProvider
{
	/// <summary>
	/// Holds the methods of one controller type, keyed by procedure alias or method name.
	/// </summary>
	private readonly IServiceProvider serviceProvider;
	private readonly Dictionary<string, MethodProvider> controllerMethods = [];

	/// <summary>
	/// Initializes a new instance of the <see cref="ControllerMethodsProvider"/> class.
	/// </summary>
	/// <param name="services">Service provider.</param>
	public ControllerMethodsProvider(IServiceProvider services)
	{
		serviceProvider = services;
	}

	/// <summary>
	/// Gets a type of processed Controller.
	/// </summary>
	public Type? Type { get; private set; }

	/// <summary>
	/// Initialize <see cref="ControllerMethodsProvider"/>.
	/// </summary>
	/// <param name="type">A type of Controller.</param>
	/// <returns>The intialized <see cref="ControllerMethodsProvider"/> trough the pattern 
	/// 'method chaining'.</returns>
	public ControllerMethodsProvider Initialize(Type type)
	{
		Type = type;
		RegisterMethods();
		return this;
	}

	/// <summary>
	/// Executes the callback method from the cache.
	/// </summary>
	/// <param name="ctrlName">A controller name.</param>
	/// <param name="doc">A function parameters in an <see cref="XmlDocument"/>.</param>
	/// <returns>A <see cref="IItem"/> object that the callback method returned.</returns>
	/// <exception cref="ArgumentException">An argument-related error occured.</exception>
	internal object Execute(string ctrlName, XmlDocument doc)
	{
		if (Type == null)
		{
			throw new NotInitializedException($"{GetType().Name} is not initialized");
		}

		// The controller is resolved on every call; the registrations in ControllerProvider make
		// it a singleton, so state is shared across requests.
		var controller = serviceProvider.GetRequiredService(Type) as IController;

		// Looks up the first child element with the controller name; procedures are the child
		// elements of that node.
		var ctrlNode = doc.DocumentElement![ctrlName];

		var responseItem = controller.CreateResponseItem();

		// iterate functions in controller
		foreach (XmlElement childNode in ctrlNode)
		{
			string procName = childNode.Name;
			// One unknown procedure throws and discards the results of procedures already run in
			// this request.
			if (!controllerMethods.TryGetValue(procName, out _))
			{
				throw new ArgumentException($"Unknown procedure {ctrlName}.{procName}.");
			}

			object fres = controllerMethods[procName].Execute(ctrlName, procName, controller, childNode);
			responseItem.Assign(procName, fres);
		}

		return responseItem;
	}

	/// <summary>
	/// JSON variant; procedures whose value is null are skipped, which lets a caller list a
	/// procedure without running it.
	/// </summary>
	internal object Execute(string ctrlName, Newtonsoft.Json.Linq.JObject obj)
	{
		if (Type == null)
		{
			throw new NotInitializedException($"{GetType().Name} is not initialized.");
		}

		var controller = serviceProvider.GetRequiredService(Type) as IController;

		var ctrlObj = obj[ctrlName] as Newtonsoft.Json.Linq.JObject;

		var responseItem = controller.CreateResponseItem();

		// iterate functions in controller
		foreach (Newtonsoft.Json.Linq.JProperty jprop in ctrlObj.Properties())
		{
			if (jprop.Value.Type != Newtonsoft.Json.Linq.JTokenType.Null)
			{
				string procName = jprop.Name;
				if (!controllerMethods.TryGetValue(procName, out _))
				{
					throw new ArgumentException($"Unknown procedure {ctrlName}.{procName}.");
				}

				// Unlike the XML path, the call goes through the controller's Execute wrapper with
				// the expected return type.
				object fres = controller.Execute(
					controllerMethods[procName].Method.ReturnType,
					() => controllerMethods[procName].Execute(ctrlName, procName, controller, obj));
				responseItem.Assign(procName, fres);
			}
		}

		return responseItem;
	}

	/// <summary>
	/// Parses <see cref="Type"/> methods and selects methods with the <see cref="ProcedureAttribute"/>.
	/// </summary>
	/// <exception cref="ArgumentException">A parameter error occured.</exception>
	/// <exception cref="NotInitializedException">Initialize was not called.</exception>
	/// <exception cref="NotSupportedException">Unsupported method return type.</exception>
	private void RegisterMethods()
	{
		if (Type == null)
		{
			throw new NotInitializedException($"{GetType().Name} is not initialized");
		}

		var methods = Type.GetMethods();
		foreach (var method in methods)
		{
			// Only public methods are scanned, because GetMethods with no flags returns public
			// members.
			if (method.GetCustomAttributes().FirstOrDefault(p => p is ProcedureAttribute)
				is ProcedureAttribute procAttr)
			{
				// Every procedure must return MethodResponse or a subclass; otherwise registration
				// fails when the controller is registered.
				if (method.ReturnType != typeof(MethodResponse)
					&& !method.ReturnType.IsSubclassOf(typeof(MethodResponse)))
				{
					throw new NotSupportedException($"Method {Type.Name}.{method.Name} should return subtype of {nameof(MethodResponse)}.");
				}

				// The key is the attribute alias or the method name; two procedures with the same
				// key make Add throw.
				controllerMethods.Add(
					procAttr.Alias ?? method.Name,

					serviceProvider
					.GetRequiredService<MethodProvider>()
					.Initialize(method));
			}
		}
	}
}
