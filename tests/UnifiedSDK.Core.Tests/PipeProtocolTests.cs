/*
 * Checks the client library's pipe protocol against a server end run in this process on real named
 * pipes, using the library's own PipeHelper as that server end. Each test takes fresh pipe names,
 * so tests running side by side never meet the same server. ServeOnce serves a single connection
 * on a background task and hands back the raw request text, so a test can check what the client
 * sent once its own call has returned. The SDK is built with its event listener off, so only the
 * command pipe is used, except in the event test, which starts the listener itself after
 * subscribing.
 */
using System.IO.Pipes;
using UnifiedSDK.Core;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.Model.EventArgs;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Core.RPC.Events;
using UnifiedSDK.Core.RPC.Vpn;
using Xunit;
using PipeOptions = UnifiedSDK.Core.RPC.PipeOptions;

namespace UnifiedSDK.Core.Tests;

/// <summary>
/// The client library against an in-process service side on real pipes: the server end is the
/// library's own PipeHelper, as the service uses it.
/// </summary>
public class PipeProtocolTests
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so each call yields a new pipe name.
    /// </summary>
    private static string NewPipeName() => "sdk-test-" + Guid.NewGuid().ToString("N");

    /// <summary>
    /// Only one server instance is allowed under the name, and asynchronous mode lets
    /// WaitForConnectionAsync wait without holding a thread.
    /// </summary>
    private static NamedPipeServerStream NewServerPipe(string name) =>
        new(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, System.IO.Pipes.PipeOptions.Asynchronous);

    /// <summary>
    /// Serves one connection: reads one request, writes the reply built from it, returns the request.
    /// </summary>
    private static Task<string> ServeOnce(string name, Func<string, string> reply) => Task.Run(async () =>
    {
        using var pipe = NewServerPipe(name);
        await pipe.WaitForConnectionAsync();
        using var helper = new PipeHelper<NamedPipeServerStream>(pipe, 3000, 3000);
        string request = helper.Read();
        helper.Write(reply(request));
        // Waits until the client has read the whole reply, because disposing the pipe right after
        // the write could cut the reply short.
        helper.WaitForPipeDrain();
        return request;
    });

    [Theory]
    [InlineData(MessageFormat.XML)]
    [InlineData(MessageFormat.JSON)]
    public async Task GetConnectionState_TravelsOverTheCommandPipe(MessageFormat format)
    {
        string name = NewPipeName();
        Task<string> server = ServeOnce(name, request =>
        {
            // The request is parsed in the format under test, so a client that wrote the other
            // format fails here rather than later.
            RootRequest parsed = format == MessageFormat.XML
                ? XmlHelper.DeserializeObject<RootRequest>(request)
                : JsonHelper.DeserializeObject<RootRequest>(request);
            Assert.NotNull(parsed.Vpn.GetConnectionState);
            var response = new RootResponse
            {
                Vpn = new VpnResponse
                {
                    GetConnectionState = new GetConnectionStateResponse(MethodResponse.OK) { OperationalState = OperationalState.TunnelConnected }
                }
            };
            return format == MessageFormat.XML ? response.ToXML() : response.ToJSON();
        });

        // The first name is the command pipe served above; the second is a fresh name that nothing
        // listens on, since the event listener is not started.
        using var sdk = new SDK(PipeOptions.CreateWithFixedNaming(name, NewPipeName()), format, startEventListener: false);
        GetConnectionStateResponse state = sdk.GetConnectionState();

        Assert.Equal(ResponseResult.Ok, state.Result);
        Assert.Equal(OperationalState.TunnelConnected, state.OperationalState);
        // An XML request begins with '<' and a JSON one does not, so this checks that the wire
        // format followed the format argument.
        Assert.Equal(format == MessageFormat.XML, (await server).StartsWith('<'));
    }

    [Fact]
    public async Task GetCredentialsWithoutDnsServer_SendsNoCustomDns()
    {
        string name = NewPipeName();
        Task<string> server = ServeOnce(name, _ =>
            new RootResponse { Vpn = new VpnResponse { GetCredentials = new GetCredentialsResponse(MethodResponse.OK) } }.ToJSON());

        using var sdk = new SDK(PipeOptions.CreateWithFixedNaming(name, NewPipeName()), MessageFormat.JSON, startEventListener: false);
        // Both DNS arguments are null, and the request that was sent must leave both DNS fields
        // unset.
        GetCredentialsResponse credentials = sdk.GetCredentials("token", new OptimalLocationNode(), false, Protocol.ChameleonTcp, null, null);

        Assert.Equal(ResponseResult.Ok, credentials.Result);
        GetCredentialsRequest sent = JsonHelper.DeserializeObject<RootRequest>(await server).Vpn.GetCredentials;
        Assert.Null(sent.CustomDns);
        Assert.Null(sent.UserDns);
    }

    [Fact]
    public async Task ErrorInResponse_RaisesSdkException()
    {
        string name = NewPipeName();
        Task<string> server = ServeOnce(name, _ =>
            new RootResponse { Error = new MethodResponse(ResponseResult.NotSupported, "Unknown procedure") }.ToJSON());

        using var sdk = new SDK(PipeOptions.CreateWithFixedNaming(name, NewPipeName()), MessageFormat.JSON, startEventListener: false);
        // The reply has a root Error and no Vpn section, so the client throws, and the exception
        // carries the error's result and message.
        var ex = Assert.Throws<SdkException>(() => sdk.StartVpnSession(new StartVpnSessionRequest()));

        Assert.Equal(ResponseResult.NotSupported, ex.Response.Error.Result);
        Assert.Equal("Unknown procedure", ex.Message);
        // The request the server received names the procedure that was called.
        Assert.Contains("StartVpnSession", await server);
    }

    [Fact]
    public async Task LongMessage_IsFramedAndReadWhole()
    {
        string name = NewPipeName();
        // Over a million characters, several of them outside ASCII, so the message must be read
        // back in more than one piece without splitting a character.
        string message = string.Concat(Enumerable.Repeat("déjà vu ✓ ", 100_000));
        // The server echoes the request, so one string checks both directions.
        Task<string> server = ServeOnce(name, request => request);

        using var client = new PipeClient(name, 3000, 3000);
        client.Connect();
        client.Write(message);

        Assert.Equal(message, client.Read());
        Assert.Equal(message, await server);
    }

    [Fact]
    public async Task EventPipe_HandshakeThenEventThenConfirm()
    {
        string name = NewPipeName();
        var raised = new TaskCompletionSource<StateChangedEventArgs>();
        // This server serves the event pipe by hand: it takes the handshake, answers it, sends one
        // event, and then reads the client's confirmation.
        Task<(string Handshake, string SentId, string ConfirmedId)> server = Task.Run(async () =>
        {
            using var pipe = NewServerPipe(name);
            await pipe.WaitForConnectionAsync();
            using var helper = new PipeHelper<NamedPipeServerStream>(pipe, 3000, 3000);
            string handshake = helper.Read();
            helper.WriteJson(new EventResponse { Handshake = MethodResponse.OK });
            var sent = new EventResponse { StateChanged = new StateChanged { State = OperationalState.TunnelConnecting } };
            helper.WriteJson(sent);
            // Blocks until the client confirms the event, and the confirmation carries an event
            // id.
            EventRequest confirm = JsonHelper.DeserializeObject<EventRequest>(helper.Read());
            return (handshake, sent.EventId, confirm.Confirm.EventId);
        });

        // The names are the other way round here: the command pipe is unused and the event pipe is
        // the one served.
        using var sdk = new SDK(PipeOptions.CreateWithFixedNaming(NewPipeName(), name), startEventListener: false);
        // Subscribes before starting the listener, so the event sent right after the handshake
        // cannot be missed.
        sdk.StateChanged += (_, e) => raised.TrySetResult(e);
        sdk.StartEventListener();

        // A 10 s bound, so a client that never confirms fails the test instead of hanging it.
        var (handshake, sentId, confirmedId) = await server.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("Handshake", handshake);
        Assert.Equal(sentId, confirmedId);
        Assert.Equal(OperationalState.TunnelConnecting, (await raised.Task.WaitAsync(TimeSpan.FromSeconds(10))).State);
    }
}
