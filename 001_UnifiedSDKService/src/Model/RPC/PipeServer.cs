/*
 * Serves a request-response command pipe. Start launches a background loop that creates a named
 * pipe server stream, on Windows with an access list built once in the constructor from
 * configuration. The loop waits for a client, checks it with the security validator, reads one
 * message, passes it to ControllerProvider.Execute and writes the reply before disconnecting.
 * Failures are answered with an error response in XML or JSON, matching the request, and
 * consecutive failures are counted; at five the stream is disposed and a new one is created. Stop
 * cancels the loop's token, and Dispose cancels it too and then makes one client round trip on the
 * same pipe name.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Core;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Service.Model.RPC
{
    internal class PipeServer : IDisposable
    {
        /// <summary>
        /// Used as both the input and the output buffer size of each server stream.
        /// </summary>
        private const int BUFFERSIZE = 1024;
        /// <summary>
        /// Passed as both the read and the write timeout to the message helper for each exchange.
        /// </summary>
        private const int PipeTimeout = 3000;      // milliseconds
        /// <summary>
        /// Limit on consecutive failures on one stream; reaching it breaks the inner loop, so the
        /// using block disposes the stream and the outer loop creates a new one. A successful
        /// exchange resets the count, so four failures, one success and four more failures never
        /// reach it.
        /// </summary>
        private const int FailCountLimit = 5;
        #region Construction

        private readonly ILogger logger;
        private readonly ControllerProvider controllerProvider;
        /// <summary>
        /// Null off Windows, where the stream is created without an access list.
        /// </summary>
        private readonly PipeSecurity? pipeSecurity;
        private readonly PipeClientSecurityValidator pipeClientSecurityValidator;

        public PipeServer(ILogger<PipeServer> logger, ControllerProvider controllerProvider, PipeClientSecurityValidator pipeClientSecurityValidator, ServiceConfiguration config)
        {
            this.logger = logger;
            this.controllerProvider = controllerProvider;
            this.pipeClientSecurityValidator = pipeClientSecurityValidator;
            // Built once here, so a bad PipePermissions entry makes construction throw instead of
            // Start.
            // Pipe ACLs exist only on Windows.
            this.pipeSecurity = OperatingSystem.IsWindows() ? PipeServer.CreatePermissions(config, logger) : null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// True from Start until the loop's task finishes without throwing.
        /// </summary>
        public bool IsWorking { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The current server stream, replaced on each pass of the outer loop and disposed when
        /// that pass ends.
        /// </summary>
        private NamedPipeServerStream? pipe;
        private CancellationTokenSource? cancellationTokenSource;
        /// <summary>
        /// The name from the latest Start; Dispose connects a client to this name.
        /// </summary>
        private string? pipeName;

        /// <summary>
        /// Being async void, Start returns to its caller at the first await, once the loop task is
        /// running, and the caller cannot await its completion.
        /// </summary>
        public async void Start(string pipeName)
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = null;
            }
            // Each Start gets a new token source, and any earlier one is disposed first, so Stop
            // and Dispose act only on the latest loop.
            cancellationTokenSource = new();
            this.pipeName = pipeName; IsWorking = true;
            await Execute(this.pipeName, cancellationTokenSource.Token).ConfigureAwait(false);
            IsWorking = false;
        }
        public void Stop()
        {
            // Cancellation ends a pending WaitForConnectionAsync and fails both loop conditions,
            // so the loops exit after the current exchange.
            cancellationTokenSource?.Cancel();
        }

        private static PipeSecurity CreatePermissions(ServiceConfiguration config, ILogger logger)
        {
            // The process owner gets full control and other principals get read and write. With no
            // PipePermissions every user gets read and write; otherwise each entry adds rules as
            // parsed below.
            var pipeSecurity = new PipeSecurity();
            try
            {
                // Owner of the current Windows identity, falling back to LocalSystem when it has
                // none.
                var defaultOwner = WindowsIdentity.GetCurrent().Owner ?? new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                var defaultOwnerAccessRule = new PipeAccessRule(defaultOwner, PipeAccessRights.FullControl, AccessControlType.Allow);
                pipeSecurity.AddAccessRule(defaultOwnerAccessRule);
                if (config.PipePermissions.IsNullOrEmpty())
                {
                    var allUsers = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    var allUsersAccessRule = new PipeAccessRule(allUsers, PipeAccessRights.ReadWrite, AccessControlType.Allow);
                    pipeSecurity.AddAccessRule(allUsersAccessRule);
                }
                else
                {
                    // Collects distinct account-domain SIDs from the profile subkey names. Names
                    // that are not valid SIDs are logged and skipped, SIDs with no account domain
                    // add nothing, and a missing key makes the loop throw, which is then logged
                    // and rethrown.
                    var regList = new List<SecurityIdentifier>();
                    var rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\");
                    foreach (var v in rk!.GetSubKeyNames())
                    {
                        try
                        {
                            var user = new SecurityIdentifier(v);
                            if (user.AccountDomainSid != null && !regList.Contains(user.AccountDomainSid))
                            {
                                regList.Add(user.AccountDomainSid);
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.LogWarning(ex, $"Failed to create SecurityIdentifier for profile: {v}");
                        }
                    }
                    foreach (var pipePermission in config.PipePermissions!)
                    {
                        // Entries take the form prefix:\\value, so known:\\WorldSid splits into
                        // known and WorldSid. Anything that does not split into exactly two parts
                        // is rejected, and the throw makes construction fail.
                        var args = pipePermission.Split(@":\\");
                        if (args.Length != 2)
                        {
                            throw new ArgumentException($"PipePermissions has unsupported value '{pipePermission}'", nameof(config));
                        }
                        var prefix = args[0];
                        switch (prefix)
                        {
                            case "known":
                                // Enum.TryParse matches the member name case-sensitively and also
                                // accepts numeric text.
                                if (!Enum.TryParse(args[1], out WellKnownSidType knownType))
                                {
                                    throw new ArgumentException($"PipePermissions has unsupported WellKnownSidType value '{args[1]}'", nameof(config));
                                }
                                switch (knownType)
                                {
                                    // These types need a domain SID, so one rule is added per
                                    // collected domain; when no domains were found, such an entry
                                    // adds nothing.
                                    case WellKnownSidType.AccountAdministratorSid:
                                    case WellKnownSidType.AccountGuestSid:
                                    case WellKnownSidType.AccountKrbtgtSid:
                                    case WellKnownSidType.AccountDomainAdminsSid:
                                    case WellKnownSidType.AccountDomainUsersSid:
                                    case WellKnownSidType.AccountDomainGuestsSid:
                                    case WellKnownSidType.AccountComputersSid:
                                    case WellKnownSidType.AccountControllersSid:
                                    case WellKnownSidType.AccountCertAdminsSid:
                                    case WellKnownSidType.AccountSchemaAdminsSid:
                                    case WellKnownSidType.AccountEnterpriseAdminsSid:
                                    case WellKnownSidType.AccountPolicyAdminsSid:
                                    case WellKnownSidType.AccountRasAndIasServersSid:
                                        foreach (var user in regList)
                                        {
                                            var domainSid = new SecurityIdentifier(knownType, user);
                                            if (!domainSid.Equals(defaultOwner))
                                            {
                                                var domainAccessRule = new PipeAccessRule(domainSid, PipeAccessRights.ReadWrite, AccessControlType.Allow);
                                                pipeSecurity.AddAccessRule(domainAccessRule);
                                            }
                                        }
                                        break;
                                    default:
                                        // Other types are built without a domain SID.
                                        var rawSid = new SecurityIdentifier(knownType, null);
                                        if (!rawSid.Equals(defaultOwner))
                                        {
                                            var rawAccessRule = new PipeAccessRule(rawSid, PipeAccessRights.ReadWrite, AccessControlType.Allow);
                                            pipeSecurity.AddAccessRule(rawAccessRule);
                                        }
                                        break;
                                }
                                break;
                            case "sid":
                                // An invalid SID string throws here and, like every error in this
                                // method, is logged and rethrown.
                                var sid = new SecurityIdentifier(args[1]);
                                // Current user have already full access permission above
                                if (!sid.Equals(defaultOwner))
                                {
                                    var access = new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow);
                                    pipeSecurity.AddAccessRule(access);
                                }
                                break;
                            default:
                                throw new ArgumentException($"PipePermissions has unsupported prefix '{pipePermission}'", nameof(config));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot create permissions for the command pipe");
                // Rethrows with the original stack trace kept.
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            return pipeSecurity;
        }

        private Task Execute(string pipeName, CancellationToken token)
        {
            // Passing the token to Task.Run means a loop whose token is already cancelled never
            // starts. The outer loop builds a fresh stream on each pass; the inner loop serves
            // clients on it.
            return Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // MaxAllowedServerInstances lets several server instances share the name; on
                    // Windows the access list from the constructor is applied at creation.
                    using (pipe = OperatingSystem.IsWindows() ? NamedPipeServerStreamAcl.Create(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, System.IO.Pipes.PipeOptions.Asynchronous, BUFFERSIZE, BUFFERSIZE, pipeSecurity)
                        : new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, System.IO.Pipes.PipeOptions.Asynchronous, BUFFERSIZE, BUFFERSIZE))
                    {
                        // The counter is per stream and starts at zero after each recreation.
                        var failCount = 0;
                        while (!token.IsCancellationRequested)
                        {
                            try
                            {
                                // After the finally block's Disconnect the stream is free again,
                                // so it waits here for the next client.
                                if (!pipe.IsConnected)
                                {
                                    await pipe.WaitForConnectionAsync(token).ConfigureAwait(false);
                                }
                            }
                            catch (ObjectDisposedException ex)
                            {
                                logger.LogDebug(ex, "Pipe server is disposed. Recreate.");
                                break;
                            }
                            catch (OperationCanceledException)
                            {
                                // A cancellation not caused by this token is treated as transient,
                                // and the wait is retried.
                                if (token.IsCancellationRequested)
                                {
                                    // stop signal
                                    break;
                                }
                                continue;
                            }
                            catch (IOException)
                            {
                                // A failed wait disconnects and counts as one failure before
                                // waiting again.
                                pipe.Disconnect();
                                failCount++;
                                continue;
                            }
                            PipeHelper<NamedPipeServerStream>? message = null;
                            bool? isXml = null;
                            try
                            {
                                try
                                {
                                    logger.LogInformation("Client Connected.");
                                    if (pipe.IsConnected && !token.IsCancellationRequested)
                                    {
                                        // A rejected client gets no reply; the continue still runs
                                        // the outer finally, so the client is disconnected, and
                                        // the rejection does not change failCount.
                                        if (!pipeClientSecurityValidator.IsClientAllowedToConnect(pipe))
                                        {
                                            logger.LogError("Pipe client is not allowed to connect. Disconnecting.");
                                            continue;
                                        }
                                        message = new(pipe, PipeTimeout, PipeTimeout);
                                        var requestData = message.Read();
                                        // A request starting with < is treated as XML, and any
                                        // later error reply uses the same format; when reading
                                        // fails before this point, XML is assumed.
                                        isXml = requestData.StartsWith('<');
                                        logger.LogDebug("Received message: " + requestData);
                                        // A null result from the controller is sent as an empty
                                        // string.
                                        var responseData = controllerProvider.Execute(requestData) ?? string.Empty;
                                        message.Write(responseData);
                                        // Only consecutive failures count, so a completed exchange
                                        // resets the counter.
                                        failCount = 0;
                                        logger.LogDebug("Response: " + responseData);
                                        //Block thread
                                        message.WaitForPipeDrain();
                                    }
                                }
                                catch (OperationCanceledException)
                                {
                                    // A cancellation during the exchange counts as a failure; the
                                    // continue still passes through the finally and disconnects.
                                    failCount++;
                                    continue;
                                }
                                catch (AggregateException ex)
                                {
                                    // Until Task.Wait is gone
                                    Exception ex2 = ex;
                                    // Unwraps nested AggregateExceptions down to the first
                                    // non-aggregate inner exception and rethrows it with its
                                    // stack, so the handlers below see, for example, an
                                    // IOException rather than the wrapper.
                                    for (; ex2 is AggregateException; ex2 = ex2.InnerException!)
                                    {
                                    }
                                    ExceptionDispatchInfo.Capture(ex2).Throw();
                                }
                            }
                            catch (ObjectDisposedException ex)
                            {
                                // Pipe disposed. Happens if client is disconnecting and re-connecting. Recreate pipe stream
                                logger.LogDebug(ex, "Pipe server is disposed. Recreate.");
                                break;
                            }
                            catch (IOException ex)
                            {
                                // Counted and logged as an error only while the client is still
                                // connected; an IOException after the client has left is logged at
                                // debug level and not counted.
                                if (pipe.IsConnected)
                                {
                                    failCount++;
                                    logger.LogError(ex, ex.Message);
                                }
                                else
                                {
                                    logger.LogDebug(ex, ex.Message);
                                }
                            }
                            catch (ArgumentException ex)
                            {
                                logger.LogError(ex, null);
                                try
                                {
                                    // Argument errors are answered with NotSupported; when this
                                    // reply gets through the counter resets, and when it fails the
                                    // failure is counted.
                                    RootResponse data = new()
                                    {
                                        Error = new(ResponseResult.NotSupported, ex.Message)
                                    };
                                    // With isXml null, meaning the request was never read, XML is
                                    // used; with message null nothing is written.
                                    message?.Write(isXml ?? true ? data.ToXML() : data.ToJSON());
                                    message?.WaitForPipeDrain();
                                    failCount = 0;
                                }
                                catch (Exception ex2)
                                {
                                    failCount++;
                                    logger.LogDebug(ex2, ex2.Message);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Unwraps one level, so the logged and returned message is that of
                                // the inner exception.
                                if (ex is System.Reflection.TargetInvocationException || ex is AggregateException)
                                {
                                    ex = ex.InnerException!;
                                }
                                logger.LogError(ex, ex.Message);
                                // When message is null, no exchange began, so there is no reply to
                                // send.
                                if (message != null)
                                {
                                    try
                                    {
                                        RootResponse data = new()
                                        {
                                            Error = new(ResponseResult.Error, ex.Message)
                                        };
                                        message.Write(isXml ?? true ? data.ToXML() : data.ToJSON());
                                        message.WaitForPipeDrain();
                                    }
                                    catch (Exception ex2)
                                    {
                                        failCount++;
                                        logger.LogDebug(ex2, ex2.Message);
                                    }
                                }
                            }
                            finally
                            {
                                try
                                {
                                    // Runs after every attempt, including rejected clients and the
                                    // continue paths, so each connection serves at most one
                                    // request.
                                    pipe.Disconnect();
                                }
                                catch (ObjectDisposedException ex)
                                {
                                    logger.LogDebug(ex, "Pipe server is disposed. Recreate.");
                                }
                            }
                            // Checked after each attempt that reaches this point; breaking leaves
                            // the inner loop, and the using block disposes the stream.
                            if (failCount >= FailCountLimit)
                            {
                                logger.LogWarning($"{failCount} errors occurred in a row, recreate command pipe server.");
                                break;
                            }
                        }
                    }
                }
            }, token);
        }

        /// <summary>
        /// Acts only if Start has run. After cancelling, it connects a client to the last pipe
        /// name, sends an empty RootRequest and reads one reply; any failure of that round trip,
        /// such as no server listening, is ignored.
        /// </summary>
        public void Dispose()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                try
                {

                    using (var pipeClient = new PipeClient(pipeName!))
                    {
                        pipeClient.Connect();
                        pipeClient.WriteJson(new RootRequest());
                        _ = pipeClient.Read();
                    }
                }
                catch
                {
                }
                // Disposed after the round trip, then cleared, so a second Dispose does nothing.
                cancellationTokenSource.Dispose();
            }
            cancellationTokenSource = null;
        }
        #endregion
    }
}
