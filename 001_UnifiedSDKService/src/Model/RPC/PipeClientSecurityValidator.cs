/*
 * Decides whether the process at the other end of a pipe may connect. It finds that process's id,
 * reads its executable path and compares the path with the configured allow lists. The id comes
 * from the Win32 pipe call on Windows and from the socket's peer credentials elsewhere. Any
 * failure to find the process or its executable denies the client.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using UnifiedSDK.Core;

namespace UnifiedSDK.Service.Model.RPC;

/// <summary>
/// Allows a pipe client whose executable is one of the configured paths or lies in one of the
/// configured directories; every client when neither list is configured.
/// </summary>
internal class PipeClientSecurityValidator
{
	private const int SOL_SOCKET = 1;
	private const int SO_PEERCRED = 17;

	private readonly ServiceConfiguration config;
	private readonly ILogger logger;

	public PipeClientSecurityValidator(ServiceConfiguration config, ILogger<PipeClientSecurityValidator> logger)
	{
		this.config = config;
		this.logger = logger;
	}

	public bool IsClientAllowedToConnect(NamedPipeServerStream pipe)
	{
		// With both lists null or empty the check is off, and no process lookup happens.
		if (config.AllowedClientExeDirectories.IsNullOrEmpty() && config.AllowedClientExePaths.IsNullOrEmpty())
		{
			return true;
		}

		string? exePath;
		try
		{
			// The Process object is disposed once MainModule is read; if no process with that id
			// is running, GetProcessById throws and the client is denied.
			using var process = Process.GetProcessById(GetClientProcessId(pipe));
			exePath = process.MainModule?.FileName;
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "Cannot find the executable of the pipe client.");
			return false;
		}

		// A directory entry matches only the executable's own folder, not its parents: with
		// /opt/app allowed, /opt/app/x passes but /opt/app/bin/x does not.
		var allowed = exePath != null &&
			((config.AllowedClientExePaths ?? []).Any(path => IsSamePath(path, exePath)) ||
			 (config.AllowedClientExeDirectories ?? []).Any(dir => IsSamePath(dir, Path.GetDirectoryName(exePath))));
		if (!allowed)
		{
			logger.LogWarning($"Pipe client '{exePath}' is not in the allowed paths or directories.");
		}

		return allowed;
	}

	/// <summary>
	/// Both sides are made absolute and lose any trailing separator, then compared ignoring case,
	/// so C:\Apps\ and c:\apps match.
	/// </summary>
	private static bool IsSamePath(string path, string? other)
	{
		return other != null && string.Equals(
			Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)),
			Path.TrimEndingDirectorySeparator(Path.GetFullPath(other)),
			StringComparison.OrdinalIgnoreCase);
	}

	private static int GetClientProcessId(NamedPipeServerStream pipe)
	{
		if (OperatingSystem.IsWindows())
		{
			if (!GetNamedPipeClientProcessId(pipe.SafePipeHandle, out var processId))
			{
				throw new Win32Exception(Marshal.GetLastPInvokeError());
			}

			return (int)processId;
		}

		// Elsewhere the pipe is a Unix domain socket, whose peer credentials name the client process.
		var credentials = default(UCred);
		var length = Marshal.SizeOf<UCred>();
		// Here the pipe handle is the socket descriptor; the length goes in as the size of UCred
		// and comes back as the size written.
		if (getsockopt((int)pipe.SafePipeHandle.DangerousGetHandle(), SOL_SOCKET, SO_PEERCRED, out credentials, ref length) != 0)
		{
			throw new Win32Exception(Marshal.GetLastPInvokeError());
		}

		return credentials.Pid;
	}

	/// <summary>
	/// Sequential layout of three ints matching the peer credential record; only Pid is read.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct UCred
	{
		public int Pid;
		public int Uid;
		public int Gid;
	}

	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern bool GetNamedPipeClientProcessId(SafePipeHandle pipe, out uint clientProcessId);

	[DllImport("libc", SetLastError = true)]
	private static extern int getsockopt(int socket, int level, int optionName, out UCred optionValue, ref int optionLength);
}
