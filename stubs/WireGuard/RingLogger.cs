// Stand-in for the WireGuard embeddable tunnel library's RingLogger: the log.bin ring buffer the
// tunnel service writes next to its configuration (a magic, the next line index, then 2048 slots
// of a nanosecond timestamp and a 512-byte line). Reading returns the lines written since the last
// read; Write is the tunnel service's side.
using System.Text;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Wireguard.Interop;

internal sealed class RingLogger : IDisposable
{
    private const uint Magic = 0xbadbabe;
    private const int MaxEntries = 2048;
    private const int MaxLineLength = 512;
    private const int HeaderBytes = 8;
    private const int LineBytes = MaxLineLength + 8;

    private readonly string path;
    private uint cursor;

    public RingLogger(string path) => this.path = path;

    public List<string> ReadLogFromMappedFile()
    {
        var lines = new List<string>();
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var reader = new BinaryReader(stream);
        if (reader.ReadUInt32() != Magic)
        {
            throw new InvalidDataException($"'{path}' is not a ring log.");
        }
        var nextIndex = reader.ReadUInt32();
        if (nextIndex - cursor > MaxEntries)
        {
            cursor = nextIndex - MaxEntries;
        }
        for (; cursor != nextIndex; cursor++)
        {
            stream.Position = HeaderBytes + (long)(cursor % MaxEntries) * LineBytes;
            var timestamp = DateTimeOffset.FromUnixTimeMilliseconds(reader.ReadInt64() / 1_000_000);
            var line = Encoding.UTF8.GetString(reader.ReadBytes(MaxLineLength)).TrimEnd('\0');
            lines.Add($"{timestamp:yyyy-MM-dd HH:mm:ss.ffffff}: {line}");
        }
        return lines;
    }

    internal static void Write(string path, string line)
    {
        using var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
        using var reader = new BinaryReader(stream, Encoding.UTF8, true);
        using var writer = new BinaryWriter(stream);
        if (stream.Length < HeaderBytes + (long)MaxEntries * LineBytes)
        {
            stream.SetLength(HeaderBytes + (long)MaxEntries * LineBytes);
            writer.Write(Magic);
            writer.Write(0u);
        }
        stream.Position = 4;
        var nextIndex = reader.ReadUInt32();
        stream.Position = HeaderBytes + (long)(nextIndex % MaxEntries) * LineBytes;
        writer.Write(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1_000_000);
        var bytes = new byte[MaxLineLength];
        Encoding.UTF8.GetBytes(line.AsSpan(0, Math.Min(line.Length, MaxLineLength / 4)), bytes);
        writer.Write(bytes);
        stream.Position = 4;
        writer.Write(nextIndex + 1);
    }

    public void Dispose()
    {
    }
}
