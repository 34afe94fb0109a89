/*
 * Runs NFAPI calls and reports every failure as NetFilterSdkException, naming the delegate's
 * method in the message. For calls that return NF_STATUS, a thrown exception is wrapped, and any
 * non-zero status also throws with that status attached.
 */
using System.Runtime.CompilerServices;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

internal static class NfInterop
{
	internal static void NFCall(Action action)
	{
		try
		{
			action();
		}
		catch (Exception ex)
		{
			throw new NetFilterSdkException("Exception occurred while calling NFAPI method " + action.Method.Name + ".", ex);
		}
	}

	internal static void NFCall(Func<NF_STATUS> func)
	{
		NF_STATUS status;
		try
		{
			status = func();
		}
		catch (Exception ex)
		{
			throw new NetFilterSdkException("Exception occurred while calling NFAPI function " + func.Method.Name + ".", ex);
		}
		if (status != 0)
		{
			throw new NetFilterSdkException("Error occurred while calling NFAPI function " + func.Method.Name + ". " + status.ToString(), status);
		}
	}
}
