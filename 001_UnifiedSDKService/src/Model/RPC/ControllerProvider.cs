using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Microsoft.Extensions.DependencyInjection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Service.Model.RPC.Controllers;
using UnifiedSDK.Tunnel.Model.Exceptions;

using Environment = System.Environment;

namespace UnifiedSDK.Service.Model.RPC;

/// <summary>
/// A factory and cache for classes with the <see cref="ControllerAttribute"/> proccessed by
/// <see cref="ControllerMethodsProvider"/>.
/// </summary>
internal class ControllerProvider
{
	/// <summary>
	/// Maps controller alias to its methods provider; filled once in the constructor.
	/// </summary>
	private readonly Dictionary<string, ControllerMethodsProvider> controllerTypeProviders = [];

	/// <summary>
	/// Initializes a new instance of the <see cref="ControllerProvider"/> class.
	/// </summary>
	/// <param name="serviceProvider">Service provider.</param>
	public ControllerProvider(IServiceProvider serviceProvider)
	{
		// Each type listed here must also be added in RegisterControllers, or GetRequiredService
		// fails when the request runs.
		Register<VpnController>(serviceProvider);
		Register<FirewallController>(serviceProvider);
		Register<ThrottlingController>(serviceProvider);
		Register<BypassDomainsController>(serviceProvider);
		Register<BypassProcessesController>(serviceProvider);
		Register<RouteViaVpnDomainsController>(serviceProvider);
		Register<RouteViaVpnProcessesController>(serviceProvider);
		Register<ConfigurationController>(serviceProvider);
		Register<FireshieldController>(serviceProvider);
		Register<SdkSettingsController>(serviceProvider);
	}

	/// <summary>
	/// Register all controllers into the dependency injection service.
	/// </summary>
	/// <param name="services">Dependency injection service collection.</param>
	/// <returns>Service collection.</returns>
	public static IServiceCollection RegisterControllers(IServiceCollection services)
	{
		services.AddSingleton<VpnController>();
		services.AddSingleton<FirewallController>();
		services.AddSingleton<ThrottlingController>();
		services.AddSingleton<BypassDomainsController>();
		services.AddSingleton<BypassProcessesController>();
		services.AddSingleton<RouteViaVpnDomainsController>();
		services.AddSingleton<RouteViaVpnProcessesController>();
		services.AddSingleton<ConfigurationController>();
		services.AddSingleton<FireshieldController>();
		services.AddSingleton<SdkSettingsController>();
		return services;
	}

	/// <summary>
	/// Executes a request to VpnService in an Xml string and returns a response.
	/// </summary>
	/// <param name="request">A RPC request.</param>
	/// <returns>An Xml string with a response.</returns>
	/// <remarks>Parses a request Xml string, selects an appropriate <see cref="ControllerMethodsProvider"/>
	/// class and a method and executes it.</remarks>
	internal string Execute(string request)
	{
		// After trimming, a leading '<' selects XML; any other input is parsed as JSON.
		request = request.Trim();
		return request.StartsWith('<') ? ExecuteXml(request) : ExecuteJson(request);
	}

	/// <summary>
	/// Registers a class with the <see cref="ControllerAttribute"/> to a colllection.
	/// </summary>
	/// <typeparam name="T">A controller, class with the attribute.</typeparam>
	/// <param name="serviceProvider">Services.</param>
	/// <exception cref="ControllerException">An exception with <see cref="ControllerException.Error"/> property in the service operational errors range.</exception>
	/// <exception cref="ArgumentNullException"><paramref name="serviceProvider"/> is null.</exception>
	protected void Register<T>(IServiceProvider serviceProvider)
		where T : class
	{
		var ctrlType = typeof(T);
		if (Attribute.GetCustomAttributes(ctrlType).FirstOrDefault(p => p is ControllerAttribute)
			is not ControllerAttribute ctrlAttr)
		{
			throw new ArgumentException($"{nameof(ControllerAttribute)} is not defined for type {ctrlType} and cannot be registered as Controller.");
		}

		// With no alias, "UserController" becomes "User", and every "Controller" substring in the
		// name is removed.
		string ctrlAlias = ctrlAttr.Alias!;
		if (string.IsNullOrEmpty(ctrlAttr.Alias))
		{
			ctrlAlias = ctrlType.Name.Replace("Controller", string.Empty, StringComparison.Ordinal);
		}

		if (controllerTypeProviders.ContainsKey(ctrlAlias))
		{
			// The message uses the attribute alias, which is empty when the name was derived.
			throw new ArgumentException("Controller with Alias " + ctrlAttr.Alias + " already registered.");
		}

		controllerTypeProviders.Add(
			ctrlAlias,
			serviceProvider
			.GetRequiredService<ControllerMethodsProvider>()
			.Initialize(ctrlType));
	}

	private string ExecuteXml(string request)
	{
		XmlDocument doc = new();
		doc.LoadXml(request);

		// take request schema
		// get executable path
		var xsdPath = Path.Combine(Path.GetDirectoryName(Environment.ProcessPath), @"schemas/RPSchema.xsd");

		// Validate XML against XSD
		if (File.Exists(xsdPath))
		{
			using (FileStream stream = new(xsdPath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				var validationResult = XmlHelper.ValidateXml(doc, stream);

				if (validationResult != null && validationResult.Length > 0)
				{
					// All schema errors are reported together, before any controller runs.
					throw new AggregateException("Xml validation failed", validationResult.ToArray());
				}
			}
		}

		RootResponse resp = new();
		// Each child of the root element is one controller call, handled in document order.
		foreach (XmlNode ctrlNode in doc.DocumentElement!.ChildNodes)
		{
			string ctrlName = ctrlNode.Name;
			if (string.IsNullOrEmpty(ctrlName))
			{
				throw new ArgumentException("Controller name is empty.");
			}

			if (!controllerTypeProviders.TryGetValue(ctrlName, out _))
			{
				throw new ArgumentException("Unknown controller " + ctrlName + ".");
			}

			object ctrlRes = controllerTypeProviders[ctrlName].Execute(ctrlName, doc);

			if (ctrlRes != null)
			{
				resp.Assign(ctrlName, ctrlRes);
			}
			else
			{
				// A null result overwrites any earlier Error, so only the last null result is
				// reported.
				resp.Error = new MethodResponse(ResponseResult.IsNull, "Result is null");
			}
		}

		// The response is serialized through a MemoryStream and decoded as UTF-8 into the returned
		// string.
		XmlSerializer xsr = new(resp.GetType());

		using (MemoryStream ms = new())
		{
			xsr.Serialize(ms, resp);

			ms.Seek(0, SeekOrigin.Begin);
			byte[] tmpArr = new byte[ms.Length];
			ms.Read(tmpArr, 0, tmpArr.Length);

			string respStr = Encoding.UTF8.GetString(tmpArr);
			return respStr;
		}
	}

	private string ExecuteJson(string request)
	{
		JObject json = JObject.Parse(request);
		RootResponse resp = new();
		foreach (JProperty jreq in json.Properties())
		{
			// Null-valued controllers are skipped, mirroring the null-procedure skip in
			// ControllerMethodsProvider.
			if (jreq.Value.Type == JTokenType.Null)
			{
				continue;
			}

			string ctrlName = jreq.Name ?? throw new ArgumentException("Controller name doesn't exist.");
			if (string.IsNullOrEmpty(ctrlName))
			{
				throw new ArgumentException("Controller name cannot be empty.");
			}

			if (!controllerTypeProviders.TryGetValue(ctrlName, out _))
			{
				throw new ArgumentException("Unknown controller " + ctrlName + ".");
			}

			object ctrlRes = controllerTypeProviders[ctrlName].Execute(ctrlName, json);

			if (ctrlRes != null)
			{
				resp.Assign(ctrlName, ctrlRes);
			}
			else
			{
				resp.Error = new MethodResponse(ResponseResult.IsNull, "Result is null");
			}
		}

		string r = JsonHelper.SerializeObject(resp);
		return r;
	}
}
