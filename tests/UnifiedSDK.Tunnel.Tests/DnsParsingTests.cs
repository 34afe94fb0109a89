/*
 * Tests DNS wire-format reading. DnsPacketParser reads questions and address answers from
 * responses. DnsMessage parses messages, combines a failed and a successful one, and follows CNAME
 * chains with compressed names. The Packet helper builds the messages used here and in
 * BypassRouteTests.
 */
using System.Net;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns.Client;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class DnsParsingTests
{
    [Theory]
    [InlineData(0x8180, 1, "192.0.2.10", true)]     // response, A record
    [InlineData(0x8180, 28, "2001:db8::10", true)]  // response, AAAA record
    [InlineData(0x0100, 1, "192.0.2.10", false)]    // a query is not read
    public void ParsesQuestionsAndAddressAnswers(int flags, int type, string address, bool parsed)
    {
        // Flags arrive from InlineData as int and are cast to ushort. 0x0100 leaves the QR bit
        // clear, so that packet is a query and yields no questions or answers.
        var response = new DnsPacketParser().ParseResponse(Packet((ushort)flags, "www.example.test", (ushort)type, IPAddress.Parse(address)));

        Assert.Equal(parsed ? ["www.example.test"] : [], response.Questions);
        Assert.Equal(parsed ? [IPAddress.Parse(address)] : [], response.Answers.Select(a => a.Address));
        Assert.All(response.Answers, a => Assert.Equal("www.example.test", a.Domain));
    }

    [Fact]
    public void TruncatedPacketIsInvalidData()
    {
        var packet = Packet(0x8180, "www.example.test", 1, IPAddress.Parse("192.0.2.10"));
        // Cutting the last 3 bytes leaves only part of the 4-byte A record data, so reading runs
        // past the end.
        Assert.Throws<InvalidDataException>(() => new DnsPacketParser().ParseResponse(packet.AsSpan(0, packet.Length - 3)));
    }

    [Fact]
    public void CombinedMessageKeepsTheSuccessfulAnswers()
    {
        // Flags 0x8183 carry RCODE 3, which is read as RCodes.NameError.
        var failed = new DnsMessage(Packet(0x8183, "www.example.test", 1, IPAddress.Parse("192.0.2.1")));
        var succeeded = new DnsMessage(Packet(0x8180, "www.example.test", 1, IPAddress.Parse("192.0.2.10")));

        var combined = new DnsMessage(failed, succeeded);

        Assert.Equal(RCodes.NameError, failed.RCODE);
        Assert.Equal(RCodes.NoError, combined.RCODE);
        Assert.Single(combined.Answers);
    }

    [Theory]
    [InlineData(false)] // the A record's name is labels followed by a pointer
    [InlineData(true)]  // the A record's name points at the CNAME's target, itself labels and a pointer
    public void CnameChainNamesAreReadWhole(bool nameIsPointer)
    {
        // Two answers: www.example.test CNAME cdn.example.test (at offset 46), then its A record.
        var packet = Packet(0x8180, "www.example.test", 1, IPAddress.Parse("192.0.2.1"))[..44];
        // Byte 7 is the low byte of ANCOUNT, raised to two answers.
        packet[7] = 2;
        // The first answer starts at 34: a 12-byte header, an 18-byte question name, then 4 bytes
        // of type and class. After its 2-byte name pointer, byte 37 is the low byte of its type,
        // set to 5 for CNAME. The slice kept bytes up to the end of its TTL at 43.
        packet[37] = 5;
        // The CNAME target is the label cdn followed by a pointer to offset 16, where example.test
        // starts in the question name.
        byte[] cdn = [3, (byte)'c', (byte)'d', (byte)'n', 0xC0, 16];
        // RDLENGTH 0,6 at bytes 44 and 45 puts the target at 46, which the pointer 0xC0, 46
        // reuses. The A record then carries type 1, class 1, TTL 60, length 4 and 192.0.2.10.
        packet = [.. packet, 0, (byte)cdn.Length, .. cdn, .. nameIsPointer ? [0xC0, 46] : cdn,
            0, 1, 0, 1, 0, 0, 0, 60, 0, 4, 192, 0, 2, 10];

        var message = new DnsMessage(packet);

        Assert.Equal(["www.example.test", "cdn.example.test"], message.Answers.Select(a => a.Name));
        Assert.Equal([IPAddress.Parse("192.0.2.10")], message.ToEntry().AllResolvedAddressList);
    }

    // One question and one answer whose name points back at the question (name compression).
    internal static byte[] Packet(ushort flags, string name, ushort type, IPAddress address)
    {
        // The header holds ID 0x1234, the flags high byte first, one question, one answer, and no
        // authority or additional records.
        var packet = new List<byte> { 0x12, 0x34, (byte)(flags >> 8), (byte)flags, 0, 1, 0, 1, 0, 0, 0, 0 };
        foreach (var label in name.Split('.'))
        {
            packet.Add((byte)label.Length);
            packet.AddRange(System.Text.Encoding.ASCII.GetBytes(label));
        }

        var data = address.GetAddressBytes();
        // A zero byte ends the name. QTYPE follows, written as 0 then the type's low byte, so only
        // types up to 255 come out right; class 1 ends the question.
        packet.AddRange([0, 0, (byte)type, 0, 1]);
        // The answer name is the pointer 0xC0 0x0C to offset 12, where the question name begins.
        // It is followed by type, class, TTL 60 and the data length: 4 for IPv4, 16 for IPv6.
        packet.AddRange([0xC0, 0x0C, 0, (byte)type, 0, 1, 0, 0, 0, 60, 0, (byte)data.Length]);
        packet.AddRange(data);
        return [.. packet];
    }
}
