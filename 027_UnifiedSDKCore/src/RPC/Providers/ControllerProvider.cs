/*
 * Sends requests over a command pipe and turns the replies into RootResponse objects. The
 * constructor builds the Vpn, Firewall, Fireshield and SdkSettings sub-providers, passing each
 * this instance, and fixes the message format used for every request. SendMessage(RootRequest)
 * serializes the request as XML or JSON and hands the text to SendMessage(string), which opens a
 * fresh pipe client for each attempt under a shared lock, then deserializes the reply. Transport
 * failures and error replies both surface as SdkException, and the async overloads run the same
 * synchronous path on the thread pool.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Providers;

internal sealed class ControllerProvider
{
    #region constructor

    internal ControllerProvider(PipeOptions pipeOptions, ILogger logger, MessageFormat messageFormat)
    {
        _logger = logger;
        _pipeNameProvider = pipeOptions.CreateCommandPipeNameProvider();
        Vpn = new VpnControllerProvider(this, logger);
        Firewall = new FirewallControllerProvider(this, logger);
        Fireshield = new FireshieldControllerProvider(this, logger);
        SdkSettings = new SdkSettingsControllerProvider(this, logger);
        _messageFormat = messageFormat;
    }

    #endregion constructor

    #region properties

    internal VpnControllerProvider Vpn { get; }

    internal FirewallControllerProvider Firewall { get; }

    internal FireshieldControllerProvider Fireshield { get; }

    internal SdkSettingsControllerProvider SdkSettings { get; }

    #endregion properties

    #region private members

    /// <summary>
    /// Held for the whole exchange, including all retries, so only one write and read pair is on
    /// the pipe at a time for any caller of this instance.
    /// </summary>
    private readonly object _thisLock = new();

    private readonly MessageFormat _messageFormat;

    private readonly ILogger _logger;

    private readonly PipeNameProvider _pipeNameProvider;

    #endregion private members

    #region internal methods

    internal string SendMessage(string message)
    {
        lock (_thisLock)
        {
            // At most three attempts are made. Only an IOException leads to another attempt, and
            // any other exception leaves the loop and the lock at once.
            for (var i = 0; i < 3; i++)
            {
                // retry mechanism: a sudden disconnect of the pipe might happen,
                // this mechanism ensures resilience in such a scenario.

                try
                {
                    // The pipe name is requested again on every attempt. The client is disposed at
                    // the end of each attempt, whether it returned a reply or threw.
                    using var pipe = new PipeClient(_pipeNameProvider.Invoke());

                    pipe.Connect();

                    pipe.Write(message);
                    var response = pipe.Read();

                    return response;
                }
                catch (IOException ex)
                {
                    _logger?.LogWarning($"{nameof(SendMessage)} - IOException: '{ex.Message}', Code: '{ex.HResult}'");
                }
            }

            // Reached only after three consecutive IOExceptions. When called through
            // SendMessage(RootRequest), this exception is wrapped as a ResponseResult.Error
            // SdkException.
            throw new IOException($"{nameof(SendMessage)} - Retried 3 times, aborting the call after continous failures.");
        }
    }

    internal Task<string> SendMessageAsync(string message)
    {
        // The thread-pool thread blocks on the lock and the pipe I/O, and the task faults with the
        // same exceptions the synchronous call throws.
        return Task.Run(() => SendMessage(message));
    }

    internal RootResponse SendMessage(RootRequest request)
    {
        RootResponse response;

        // The try covers serialization, sending and parsing. The NotSupportedException from the
        // default branch and the exhausted-retry IOException both land in the last catch, which
        // keeps only their message.
        try
        {
            switch (_messageFormat)
            {
                case MessageFormat.XML:
                    response = SendMessageXml(request);
                    break;

                case MessageFormat.JSON:
                    response = SendMessageJson(request);
                    break;

                default:
                    throw new NotSupportedException($"Unsupported message format: {_messageFormat}");
            }
        }
        catch (UnauthorizedAccessException uaex)
        {
            _logger?.LogError("An unauthorized access exception is thrown.");
            throw new SdkException(new RootResponse()
            {
                Error = new MethodResponse(ResponseResult.TransportNotAuthorized, uaex.Message),
            });
        }
        catch (TimeoutException)
        {
            _logger?.LogError("A timeout exception is thrown.");
            throw new SdkException(new RootResponse()
            {
                Error = MethodResponse.ConnectionTimeout,
            });
        }
        catch (TaskCanceledException)
        {
            // This catch is listed before the general Exception catch so that cancellation maps to
            // MethodResponse.Timeout, which differs from the ConnectionTimeout used for
            // TimeoutException.
            _logger?.LogError("A timeout exception is thrown.");
            throw new SdkException(new RootResponse()
            {
                Error = MethodResponse.Timeout,
            });
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Unhandled exception is thrown.");
            throw new SdkException(new RootResponse()
            {
                Error = new MethodResponse(ResponseResult.Error, e.Message),
            });
        }

        // This check sits outside the try, so the SdkException it throws is not rewrapped by the
        // catch blocks and carries the server's full response.
        if (response.Error != null)
        {
            _logger?.LogError($"{nameof(SendMessage)} - Error response: '{response.Error.Result}', Message: '{response.Error.Message}'");
            throw new SdkException(response);
        }

        return response;

        RootResponse SendMessageXml(RootRequest o)
        {
            string requestMessage;

            // The serializer is chosen for the runtime type of the request, so a derived request
            // type is written with its own members.
            var serializer = XmlHelper.GetSerializerWithOverrides(o.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, o);
                // Serialize leaves the stream position at the end, so without this rewind
                // ReadToEnd would return an empty string.
                stream.Seek(offset: 0, SeekOrigin.Begin);

                using (var reader = new StreamReader(stream))
                {
                    requestMessage = reader.ReadToEnd();
                }
            }

            var responseMessage = SendMessage(requestMessage);

            // The reply is parsed with a plain serializer for RootResponse, without the overrides
            // used for the request, after encoding the text as UTF-8.
            serializer = new XmlSerializer(typeof(RootResponse));

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(responseMessage)))
            using (var reader = XmlReader.Create(stream))
            {
                return serializer.Deserialize(reader) as RootResponse;
            }
        }

        RootResponse SendMessageJson(RootRequest o)
        {
            return JsonHelper.DeserializeObject<RootResponse>(SendMessage(JsonHelper.SerializeObject(o)));
        }
    }

    internal Task<RootResponse> SendMessageAsync(RootRequest request)
    {
        return Task.Run(() => SendMessage(request));
    }

    #endregion internal methods
}
