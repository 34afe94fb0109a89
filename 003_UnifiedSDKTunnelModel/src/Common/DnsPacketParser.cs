/*
 * Extracts from a raw DNS response the queried host names and the IPv4 or IPv6 addresses in its
 * answers. ParseResponse walks the packet with DnsResponsePointer, an immutable cursor over the
 * span: every read returns a new cursor further along, so the steps are chained. A response comes
 * back as DnsResponse.Empty if it is not a standard-query reply, if it has no questions or no
 * answers, or if it holds an answer of an unhandled type. Any read error is wrapped in
 * InvalidDataException.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Parses DNS response packets.
/// </summary>
internal sealed class DnsPacketParser
{
    public DnsResponse ParseResponse(ReadOnlySpan<byte> data)
    {
        try
        {
            // Skips the 2-byte transaction ID, then reads the flags, the question count and the
            // answer count, each big-endian.
            DnsResponsePointer pointer = new DnsResponsePointer(data, 0).Advance(2)
                .ReadUInt16(out ushort control)
                .ReadUInt16(out ushort questionCount)
                .ReadUInt16(out ushort answerCount);

            // Skipping the authority and additional counts lands on the first question at byte 12,
            // the end of the fixed header.
            DnsResponsePointer recordsPointer = pointer.Advance(4);

            if (!IsASimpleResponse(control))
            {
                return DnsResponse.Empty;
            }

            if (questionCount == 0 || answerCount == 0)
            {
                return DnsResponse.Empty;
            }

            // Read questions
            List<string> domainNameList = new((int)questionCount);
            for (int questionIndex = 0; questionIndex < questionCount; questionIndex++)
            {
                pointer = recordsPointer.ReadDomain(out string domainName)
                                        .ReadUInt16(out ushort recordType)
                                        .ReadUInt16(out ushort recordClass);

                recordsPointer = pointer;
                // Only A (1) and AAAA (28) questions of class IN (1) are listed; other questions
                // are still read past so the cursor stays aligned.
                if (IsAHostAddressRecord(recordType) && IsAInternetRecord(recordClass))
                {
                    domainNameList.Add(domainName);
                }
            }

            // Read answers
            List<DnsAnswer> answers = new((int)answerCount);
            for (int answerIndex = 0; answerIndex < answerCount; answerIndex++)
            {
                // Reads the owner name, the type and the class (discarded), skips the 4-byte TTL
                // and reads the data length.
                pointer = recordsPointer.ReadDomain(out string domainName)
                                        .ReadUInt16(out ushort recordType)
                                        .ReadUInt16(out _)
                                        .Advance(4)
                                        .ReadUInt16(out ushort dataLength);

                byte[]? recordData = null;
                switch ((DnsRecordType)recordType)
                {
                    case DnsRecordType.A:
                        // Takes the 4 address bytes, then skips whatever the declared length says
                        // remains, so the cursor lands on the next record.
                        pointer = pointer.ReadArray(4, out recordData).Advance(dataLength - recordData.Length);
                        break;
                    case DnsRecordType.AAAA:
                        pointer = pointer.ReadArray(16, out recordData).Advance(dataLength - recordData.Length);
                        break;
                    case DnsRecordType.Ptr:
                    case DnsRecordType.Txt:
                    case DnsRecordType.Srv:
                        // These resource record types aren't of an interest for us right now, so ignore their content.
                        pointer = pointer.Advance(dataLength);
                        break;
                    default:
                        // Any other record type abandons the whole response instead of skipping
                        // just that record.
                        return DnsResponse.Empty;
                }

                recordsPointer = pointer;
                if (recordData != null)
                {
                    // Four bytes build an IPv4 address and sixteen an IPv6 one.
                    IPAddress ip = new(recordData);
                    answers.Add(new DnsAnswer(domainName, ip));
                }
            }

            return new DnsResponse(domainNameList, answers);
        }
        catch (Exception e)
        {
            throw new InvalidDataException("Failed to parse DNS response", e);
        }
    }

    private static bool IsASimpleResponse(ushort control)
    {
        // Bits 11 to 14 of the flags hold the opcode; for flags 0x8180 this gives (0x8180 >> 11) &
        // 0xF = 0, a standard query.
        byte operationCode = (byte)((control >> 11) & ((1 << 4) - 1));
        // Shifting right by 15 leaves only the top bit, which is 1 for a response; for 0x8180 that
        // is 1, so the check passes.
        byte response = (byte)((control >> 15) & ((1 << 15) - 1));
                
        return (response ^ 1) == 0 && operationCode == 0;
    }

    private static bool IsAHostAddressRecord(ushort recordType)
    {
        return recordType is 1 or 28;
    }

    private static bool IsAInternetRecord(ushort recordClass)
    {
        return recordClass == 1;
    }

    private enum DnsRecordType : ushort
    {
        A = 1,
        Ptr = 12,
        Txt = 16,
        AAAA = 28,
        Srv = 33,
    }

    private readonly ref struct DnsResponsePointer
    {
        private readonly ReadOnlySpan<byte> data;
        private readonly int offset;

        public DnsResponsePointer(ReadOnlySpan<byte> data, int offset)
        {
            // An offset equal to the length is allowed, so a cursor can sit just past the last
            // byte; anything outside that range throws.
            if (offset < 0 || offset > data.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), offset,
                    "Offset points outside of response data.");
            }

            this.data = data;
            this.offset = offset;
        }

        public DnsResponsePointer Advance(int relativeOffset)
        {
            return new DnsResponsePointer(data, offset + relativeOffset);
        }

        public DnsResponsePointer ReadUInt16(out ushort value)
        {
            ReadOnlySpan<byte> slice = data[offset..];
            value = BinaryPrimitives.ReadUInt16BigEndian(slice);

            return Advance(2);
        }

        public DnsResponsePointer ReadArray(int length, out byte[] array)
        {
            array = data.Slice(offset, length).ToArray();

            return Advance(length);
        }

        public DnsResponsePointer ReadDomain(out string domain)
        {
            List<string> chunks = new();
            DnsResponsePointer pointer = this;

            bool final;
            do
            {
                // Every chunk is given the offset where this name starts, and a compression
                // pointer inside the name must point before that offset.
                pointer = pointer.ReadChunk(offset, out string chunk, out final);
                chunks.Add(chunk);
            } while (!final);

            domain = string.Join(".", chunks.Where(x => x.Length > 0));

            return pointer;
        }

        private DnsResponsePointer ReadByte(out byte value)
        {
            value = data[offset];

            return Advance(1);
        }

        private DnsResponsePointer ReadChunk(out string chunk, out bool final)
        {
            return ReadChunk(offset, out chunk, out final);
        }

        private DnsResponsePointer ReadChunk(int domainStart, out string chunk, out bool final)
        {
            DnsResponsePointer pointer = ReadByte(out byte length);

            if (length == 0x00)
            {
                chunk = string.Empty;
                final = true;

                return pointer;
            }

            // Cut the first two bits off the length value...
            bool isCompressed = (length & 0b1100_0000) == 0b1100_0000;
            if (isCompressed)
            {
                // ... because they serve as a compressed stream marker.

                int rawLength = length & ~0b1100_0000; // upper 6 bits of the 14-bit offset
                // A compressed reference is 14 bits: the low 6 bits of the first byte and all of
                // the second. For example, 0xC0 0x0C gives offset 12, the first question's name.
                DnsResponsePointer newPointer = pointer.ReadByte(out byte offsetLowerHalf);

                int newOffset = (rawLength << 8) | offsetLowerHalf;

                // A compression pointer must refer to a name that occurs before the one being read.
                if (newOffset >= domainStart)
                {
                    throw new InvalidDataException("Compression pointer does not refer to a prior name.");
                }

                DnsResponsePointer subReader = new(data, newOffset);

                // A separate cursor reads the referenced name in full, and it becomes the rest of
                // this name; that cursor's end position is discarded.
                subReader.ReadDomain(out chunk);
                final = true;

                // Reading resumes after the two pointer bytes, not after the referenced name.
                return newPointer;
            }

            final = false;

            // For a plain label, the length byte is followed by that many bytes, which are decoded
            // as UTF-8.
            return pointer.ReadString(length, out chunk);
        }

        private DnsResponsePointer ReadString(int length, out string value)
        {
            byte[] bytes = data.Slice(offset, length).ToArray();
            value = Encoding.UTF8.GetString(bytes);

            return Advance(length);
        }
    }
}
