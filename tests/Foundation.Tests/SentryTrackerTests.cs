/*
 * Sends an error through SentryTracker and takes apart the envelope it posts. A self-signed
 * loopback certificate is placed in the current user's trusted roots and removed again in the
 * finally block. A one-shot TLS relay passes the tracker's request on to an HttpListener. One
 * Fakes class serves as every provider the tracker needs, and only the constants instance receives
 * the relay's address.
 */
using System.IO.Abstractions.TestingHelpers;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Foundation.Sentry;
using Foundation.Sentry.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundation.Tests;

public class SentryTrackerTests
{
    [Fact]
    public async Task TrackErrorAsyncPostsEnvelopeWithExceptionChainTagsAndAttachments()
    {
        // The tracker only speaks https, which HttpListener cannot serve here: a TLS front with a
        // certificate trusted for this test only passes the bytes on to the listener.
        using var certificate = CreateLoopbackCertificate();
        // Adding the certificate to the current user's root store lets the tracker's TLS
        // validation accept the relay's certificate. The finally block removes it even when an
        // assertion fails.
        using var trustedRoots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        trustedRoots.Open(OpenFlags.ReadWrite);
        // Loading from RawData adds only the public certificate, so the store never receives the
        // private key.
        trustedRoots.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        try
        {
            var httpPort = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
            listener.Start();
            var front = new TcpListener(IPAddress.Loopback, 0);
            front.Start();
            // The relay is started without awaiting it. It serves the single connection the
            // tracker opens.
            _ = RelayOneConnection(front, certificate, httpPort);
            var address = $"127.0.0.1:{((IPEndPoint)front.LocalEndpoint).Port}";
            var tracker = new SentryTracker(new Fakes(), new Fakes(), new Fakes(), new Fakes(address));
            var exception = new InvalidOperationException("outer", new ArgumentException("inner")).ToModelException();

            // Tracking starts before the listener is awaited, because the post can complete only
            // after the listener answers.
            var tracking = tracker.TrackErrorAsync(exception, false, [AttachedFile("/logs/app.log", "log line")], new Dictionary<string, object> { ["session"] = "s1" });
            // The 30-second bound makes the test fail, instead of hanging, if the tracker never
            // posts.
            var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(30));
            var body = await new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEndAsync();
            // Closing the response ends the tracker's request, so the tracking task can complete.
            context.Response.Close();

            Assert.True(await tracking);
            Assert.Equal("/api/7/envelope/", context.Request.Url!.AbsolutePath);
            // The key in the header is "public-key", while DsnPublicKey returns that text in
            // Base64, so the tracker must decode the key.
            Assert.Equal("Sentry sentry_version=7, sentry_key=public-key", context.Request.Headers["X-ENVELOPE-AUTH"]);
            // The envelope is newline-separated: the envelope header, the report's item header,
            // the report, the attachment's item header and the attachment.
            var lines = body.Split('\n');
            Assert.Equal($"https://public-key@{address}/7", (string)JObject.Parse(lines[0])["dsn"]!);
            // The item header's length is the report line's UTF-8 byte count.
            Assert.Equal(Encoding.UTF8.GetByteCount(lines[2]), (int)JObject.Parse(lines[1])["length"]!);
            var report = JObject.Parse(lines[2]);
            // Inner exceptions are listed first: "inner" comes before "outer".
            Assert.Equal(new[] { "inner", "outer" }, report["exception"]!.Select(e => (string)e["value"]!));
            // GetProperties supplies channel=test, which shows up under tags.tags. The dictionary
            // passed to TrackErrorAsync shows up under context.
            Assert.Equal("test", (string)report["tags"]!["tags"]!["channel"]!);
            Assert.Equal("s1", (string)report["context"]!["session"]!);
            // "log line" is 8 bytes in UTF-8, which matches the attachment header's length.
            Assert.Equal(8, (int)JObject.Parse(lines[3])["length"]!);
            Assert.Equal("log line", lines[4]);
        }
        finally
        {
            trustedRoots.Remove(certificate);
        }
    }

    private static System.IO.Abstractions.IFileInfo AttachedFile(string path, string content)
    {
        // The file exists only in a mock file system, so the attachment is read through IFileInfo
        // without touching the disk.
        return new MockFileSystem(new Dictionary<string, MockFileData> { [path] = new(content) }).FileInfo.New(path);
    }

    private static X509Certificate2 CreateLoopbackCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static async Task RelayOneConnection(TcpListener front, X509Certificate2 certificate, int httpPort)
    {
        using var client = await front.AcceptTcpClientAsync();
        // The relay stops accepting after the first connection.
        front.Stop();
        using var tls = new SslStream(client.GetStream());
        await tls.AuthenticateAsServerAsync(certificate);
        using var backend = new TcpClient();
        await backend.ConnectAsync(IPAddress.Loopback, httpPort);
        // WhenAny ends the relay as soon as either copy direction finishes, and the using
        // declarations then close both connections.
        await Task.WhenAny(tls.CopyToAsync(backend.GetStream()), backend.GetStream().CopyToAsync(tls));
    }

    /// <summary>
    /// Address defaults to empty, which is the value the three provider instances carry.
    /// </summary>
    private sealed class Fakes(string address = "") : IDeviceHashProvider, IPropertiesProvider, IDeviceInfoProvider, ISentryConstants
    {
        public string Value => "device-hash";
        public IReadOnlyDictionary<string, object> GetProperties() => new Dictionary<string, object> { ["channel"] = "test" };
        public Device DeviceInfo => new DeviceBuilder().Build();
        public string DsnPublicKey => Convert.ToBase64String(Encoding.UTF8.GetBytes("public-key"));
        public string ProjectId => "7";
        public string Address => address;
    }
}
