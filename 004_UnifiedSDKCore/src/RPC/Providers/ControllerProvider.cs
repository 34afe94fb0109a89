/*
 * Carries controller requests over a command pipe and turns the replies or failures into results
 * or SdkException. A RootRequest is serialized as XML or JSON, using the format chosen at
 * construction. It is then sent as a string through SendMessage(string), which opens a fresh
 * PipeClient per attempt and retries on IOException, and the reply string is deserialized back
 * into a RootResponse. One lock serializes all pipe exchanges, so concurrent callers, including
 * the Task.Run async wrappers, wait their turn. The Vpn, Firewall and SdkSettings sub-providers
 * hold this instance and send through it.
 */
namespace UnifiedSDK.Core.RPC.Providers
{
    using Microsoft.Extensions.Logging;
    using System;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using UnifiedSDK.Core.Model;
    using UnifiedSDK.Core.Model.Enums;

    /// <summary>
    /// Sends messages to controller
    /// </summary>
    internal sealed class ControllerProvider
    {
        /// <summary>
        /// Total number of exchanges tried, not retries after the first: with 3, a message is
        /// attempted at most three times before IOException is thrown.
        /// </summary>
        private const int MaxSendAttempts = 3;
        private readonly MessageFormat messageFormat;
        private readonly ILogger logger;
        /// <summary>
        /// Invoked on every attempt, so each new PipeClient gets whatever name the provider returns
        /// at that moment.
        /// </summary>
        private readonly PipeNameProvider getCommandPipeName;
        /// <summary>
        /// Guards the whole retry loop so only one connect-write-read exchange runs at a time on
        /// this instance.
        /// </summary>
        private readonly object sendLockObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerProvider"/> class.
        /// </summary>
        /// <param name="pipeOptions">Instance of <see cref="PipeOptions"/>.</param>
        /// <param name="logger">Instance of <see cref="ILogger"/>.</param>
        /// <param name="messageFormat">Indicates <see cref="MessageFormat"/>.</param>
        internal ControllerProvider(PipeOptions pipeOptions, ILogger logger, MessageFormat messageFormat)
        {
            this.logger = logger;
            this.getCommandPipeName = pipeOptions.CreateCommandPipeNameProvider();
            // Passing this before messageFormat is assigned works for the Firewall and SdkSettings
            // sub-providers shown, since their constructors only store the reference; the format
            // is read only when a request is sent.
            this.Vpn = new VpnControllerProvider(this, logger);
            this.Firewall = new FirewallControllerProvider(this, logger);
            this.SdkSettings = new SdkSettingsControllerProvider(this, logger);
            this.messageFormat = messageFormat;
        }

        /// <summary>
        /// Gets instance of <see cref="VpnControllerProvider"/>.
        /// </summary>
        internal VpnControllerProvider Vpn { get; }

        /// <summary>
        /// Gets instance of <see cref="FirewallControllerProvider"/>.
        /// </summary>
        internal FirewallControllerProvider Firewall { get; }

        /// <summary>
        /// Gets instance of <see cref="SdkSettingsControllerProvider"/>.
        /// </summary>
        internal SdkSettingsControllerProvider SdkSettings { get; }

        /// <summary>
        /// Sends message and gets response.
        /// </summary>
        /// <param name="message">Message as string.</param>
        /// <returns>Response string.</returns>
        /// <exception cref="IOException">When error occurred while sending message or all send retries have failed.</exception>
        internal string SendMessage(string message)
        {
            lock (this.sendLockObject)
            {
                var attempts = 0;
                while (attempts < MaxSendAttempts)
                {
                    try
                    {
                        // A new client is created and disposed on each attempt, so a pipe left
                        // broken by a failed attempt is not reused.
                        using var client = new PipeClient(this.getCommandPipeName());

                        client.Connect();
                        client.Write(message);
                        return client.Read();
                    }
                    catch (System.IO.IOException ex)
                    {
                        // Only IOException is counted and retried; any other exception leaves the
                        // lock and reaches the caller on the first failure. Example: two
                        // IOExceptions followed by a successful read return the third reply.
                        attempts++;
                        this.logger?.LogWarning($"{nameof(this.SendMessage)} failed with {nameof(IOException)}: {ex.Message}, {ex.HResult}. Retrying.");
                    }
                }
            }

            // Reached only after MaxSendAttempts IOExceptions, once the lock has been released.
            throw new System.IO.IOException("Error occurred while sending message through Command Pipe. Pipe failed to connect or is in broken state");
        }

        /// <summary>
        /// Sends message asynchronously and gets response.
        /// </summary>
        /// <param name="message">Message as string.</param>
        /// <returns>Represents asynchronous operation with <see cref="string"/> as return type.</returns>
        internal Task<string> SendMessageAsync(string message)
        {
            // Runs the blocking send on a thread-pool thread; the lock inside still serializes it
            // with synchronous callers.
            return Task.Run(() =>
            {
                return this.SendMessage(message);
            });
        }

        /// <summary>
        /// Sends request and gets response.
        /// </summary>
        /// <param name="request">Instance of <see cref="RootRequest"/>.</param>
        /// <returns>Instance of <see cref="RootResponse"/> with result or <see cref="RootResponse.Error"/>.</returns>
        /// <exception cref="SdkException"></exception>
        internal RootResponse SendMessage(RootRequest request)
        {
            RootResponse SendXml(RootRequest ext)
            {
                string requestXml;

                // The request serializer is built for the request's runtime type with the helper's
                // overrides, while the reply below is read with a plain serializer for
                // RootResponse.
                var serializer = XmlHelper.GetSerializerWithOverrides(ext.GetType());
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, ext);

                    // Rewind after serializing so the reader sees the XML document from its start.
                    stream.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(stream))
                    {
                        requestXml = sr.ReadToEnd();
                    }
                }

                requestXml = this.SendMessage(requestXml);

                serializer = new System.Xml.Serialization.XmlSerializer(typeof(RootResponse));
                // The reply string is encoded as UTF-8 bytes so XmlReader can parse it from a
                // stream.
                using (var responseStream = new MemoryStream(Encoding.UTF8.GetBytes(requestXml)))
                {
                    using (var reader = System.Xml.XmlReader.Create(responseStream))
                    {
                        return serializer.Deserialize(reader) as RootResponse;
                    }
                }
            }

            // JSON path: serializing and deserializing go entirely through JsonHelper, over the
            // same string transport as XML.
            RootResponse SendJson(RootRequest ext)
            {
                var requestString = JsonHelper.SerializeObject(ext);
                return JsonHelper.DeserializeObject<RootResponse>(this.SendMessage(requestString));
            }

            RootResponse result;
            try
            {
                // An unknown format throws NotSupportedException inside the try, so it too ends up
                // wrapped by the general catch as an SdkException with ResponseResult.Error.
                result = this.messageFormat switch
                {
                    MessageFormat.XML => SendXml(request),
                    MessageFormat.JSON => SendJson(request),
                    _ => throw new NotSupportedException($"Unsupported message format {this.messageFormat}"),
                };
            }
            catch (UnauthorizedAccessException ex)
            {
                // Each transport failure becomes a RootResponse carrying a specific
                // MethodResponse, so callers see only SdkException. The catch order matters,
                // because the final Exception clause would otherwise take these cases.
                this.logger?.LogError("SendMessage connection failed because the client pipe is not authorized to connect.");
                throw new SdkException(
                    new RootResponse()
                    {
                        Error = new MethodResponse(ResponseResult.TransportNotAuthorized, ex.Message)
                    });
            }
            catch (TimeoutException)
            {
                this.logger?.LogError("SendMessage connection failed by timeout.");
                throw new SdkException(
                    new RootResponse()
                    {
                        Error = MethodResponse.ConnectionTimeout
                    });
            }
            catch (TaskCanceledException)
            {
                this.logger?.LogError("SendMessage execution canceled by timeout.");
                throw new SdkException(
                    new RootResponse()
                    {
                        Error = MethodResponse.Timeout
                    });
            }
            catch (Exception ex)
            {
                // Catches everything else, including the IOException thrown after all send
                // attempts fail and serializer errors, and keeps the exception message in the
                // response.
                this.logger?.LogError(ex, "SendMessage failed.");
                throw new SdkException(
                    new RootResponse()
                    {
                        Error = new MethodResponse(ResponseResult.Error, ex.Message)
                    });
            }

            // A reply that parsed but carries an Error is also turned into SdkException, so a
            // returned result always has a null Error.
            if (result.Error != null)
            {
                this.logger?.LogError(
                    $"{nameof(this.SendMessage)} bad response: {result.Error.Result} - {result.Error.Message}.");
                throw new SdkException(result);
            }

            return result;
        }

        /// <summary>
        /// Sends request and gets response asynchronously.
        /// </summary>
        /// <param name="request">Instance of <see cref="RootRequest"/>.</param>
        /// <returns>Represents asynchronous operation with <see cref="RootResponse"/> as return type.</returns>
        internal Task<RootResponse> SendMessageAsync(RootRequest request)
        {
            // Serialization, sending and error mapping all run on a thread-pool thread, and
            // SdkException surfaces when the task is awaited.
            return Task.Run(() =>
            {
                return this.SendMessage(request);
            });
        }
    }
}
