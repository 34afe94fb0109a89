/*
 * Builds DNS query packets, parses DNS responses from raw bytes, and merges several responses into
 * one. Parse reads the 12-byte header, then the questions from offset 12, then the answers.
 * ReadQuestion, ReadAnswer and ReadName share one running offset, passed by reference, which each
 * advances past what it consumed. GetBytes writes the header and questions only, and ToEntry turns
 * the first question's name and the answers' addresses into a HostEntry. Authority and additional
 * records are counted but never read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Backend.UserApi.Model.Network;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns.Client
{
    internal sealed class DnsMessage
    {
        /// <summary>
        /// Wraps the array in a span without copying it. The buffer must hold the header and every
        /// question and answer its counts announce, or indexing throws.
        /// </summary>
        internal DnsMessage(byte[] buffer) : this()
        {
            Span<byte> span = new Span<byte>(buffer);
            Parse( span );
        }

        /// <summary>
        /// Combines responses, for example one to an A query and one to an AAAA query, into a
        /// single message. Questions and answers are concatenated, in order, from every message
        /// whose RCODE is NoError. The flags, ID and RCODE come from the first such message, or
        /// from messages[0] when none succeeded, so at least one message must be passed. With no
        /// success, Questions and Answers keep their empty defaults and both counts stay zero.
        /// </summary>
        internal DnsMessage( params DnsMessage[] messages)
        {
            var successfulMessages = messages.Where(p => p.RCODE == RCodes.NoError).ToList();
            var mainSuccessfulMessage = successfulMessages.FirstOrDefault() ?? messages[0];
            if (successfulMessages.Count > 0)
            {
                Questions = successfulMessages.SelectMany(p => p.Questions).ToArray();
                Answers = successfulMessages.SelectMany(p => p.Answers).ToList().AsReadOnly();
                AnswersCount = Answers.Count;
                QuestionsCount = Questions.Length;
            }

            AA = mainSuccessfulMessage.AA;
            AD = mainSuccessfulMessage.AD;
            // Authority and additional sections are not carried into the merged message, so their
            // counts are reset.
            AdditionalRecordsCount = 0;
            AuthorityRecordsCount = 0;
            CD = mainSuccessfulMessage.CD;
            ID = mainSuccessfulMessage.ID;
            OPCODE = mainSuccessfulMessage.OPCODE;
            QR = mainSuccessfulMessage.QR;
            RA = mainSuccessfulMessage.RA;
            RCODE = mainSuccessfulMessage.RCODE;
            RD = mainSuccessfulMessage.RD;
            TC = mainSuccessfulMessage.TC;
            Z = mainSuccessfulMessage.Z;
        }

        internal DnsMessage() { }

        /// <summary>
        /// Recursion desired is on by default for queries built with the parameterless constructor.
        /// </summary>
        internal bool RD { get; set; } = true;
        internal DnsQuestion[] Questions { get; set; } = Array.Empty<DnsQuestion>();
        internal IReadOnlyCollection<DnsAnswer> Answers { get; private set; } = Array.Empty<DnsAnswer>();
        internal ushort ID { get; set; }
        internal bool QR { get; private set; }
        internal byte OPCODE { get; set; }
        internal bool AA { get; private set; }
        internal bool TC { get; private set; }
        internal bool RA { get; set; }
        internal bool Z { get; private set; }
        internal bool AD { get; private set; }
        internal bool CD { get; set; }
        internal RCodes RCODE { get; private set; }
        internal int QuestionsCount { get; private set; }
        internal int AnswersCount { get; private set; }
        internal int AuthorityRecordsCount { get; private set; }
        internal int AdditionalRecordsCount { get; private set; }

        /// <summary>
        /// Needs at least one question, because the host name comes from the first. Answers other
        /// than A and AAAA have no address and are dropped.
        /// </summary>
        internal HostEntry ToEntry()
        {
            var name = Questions[0].Name;
            var ips = Answers?.Where(p=>p.Address != null).Select(p => p.Address).ToArray();
            return new HostEntry(name, ips);
        }

        internal byte[] GetBytes()
        {
            List<byte> data = new List<byte>();
            // Only the ID, opcode, RD, RA, CD and question count are set. Bytes 6 to 11, which
            // hold the answer, authority and additional counts, stay zero.
            byte[] header = new byte[12];
            header[00] = (byte)(ID >> 8);
            header[01] = (byte)(ID & 0xFF);
            // The opcode takes bits 3 to 6 of the third byte and RD takes bit 0, so a standard
            // query with RD set gives 0x01.
            header[02] = (byte)(((OPCODE & 0x0F) << 3) | (RD ? 1 : 0));
            header[03] = (byte)((RA ? 1 : 0) << 7 | (CD ? 1 : 0) << 4);

            header[04] = (byte)((Questions.Length) >> 8);
            header[05] = (byte)((Questions.Length) & 0xFF);

            List<byte[]> bodyData = new List<byte[]>();


            foreach (var question in Questions)
            {
                // A label's length goes in one byte whose top two bits mark a compression pointer,
                // so labels over 63 characters are refused.
                if (question.Name.Split('.').Any(label => label.Length > 63))
                    throw new NotSupportedException("Label '" + question.Name + "' too long");

                var domainet = question.Name.Split('.');
                foreach (var label in domainet)
                {
                    bodyData.Add(new[] { Convert.ToByte(label.Length) }.Concat(Encoding.ASCII.GetBytes(label)).ToArray());
                }


                // The leading zero ends the name as the root label. Type and class follow as two
                // big-endian bytes each, and only the low byte of each enum value is written.
                bodyData.Add(new byte[] { 0x0, 0x00, (byte)question.Type, 0x0, (byte)question.Class });
            }

            data.AddRange(header);
            data.AddRange(bodyData.SelectMany(p => p));
            return data.ToArray();
        }

        /// <summary>
        /// Reads the name, type, class, TTL and data length in that order, then moves index past
        /// the data. The data becomes an IPAddress only for A and AAAA records (4 or 16 bytes); for
        /// other types it is skipped by its length.
        /// </summary>
        private static DnsAnswer ReadAnswer(Span<byte> buffer, ref int index)
        {
            var answer = new DnsAnswer();
            answer.Name = ReadName(buffer, ref index);

            answer.Type = (RecordType)((buffer[index] << 8) + buffer[index + 1]);
            index += 2;

            answer.Class = (RecordClass)((buffer[index] << 8) + buffer[index + 1]);
            index += 2;

            // TTL is a 32-bit big-endian count of seconds.
            answer.TTL = TimeSpan.FromSeconds((buffer[index] << 24) + (buffer[index + 1] << 16) + (buffer[index + 2] << 8) + (buffer[index + 3]));
            index += 4;

            int length = (buffer[index] << 8) + buffer[index + 1];
            index += 2;

            switch (answer.Type)
            {
                case RecordType.A:
                case RecordType.AAAA:
                    var slice = buffer.Slice(index, length);
                    answer.Address = new IPAddress(slice.ToArray());
                    break;
            }
            index += length;


            return answer;
        }

        /// <summary>
        /// Reads a name followed by a two-byte type and a two-byte class, leaving index at the
        /// start of the next record.
        /// </summary>
        private static DnsQuestion ReadQuestion(Span<byte> buffer, ref int index)
        {
            DnsQuestion question = new DnsQuestion();
            question.Name = ReadName(buffer, ref index);


            question.Type = (RecordType)((buffer[index] << 8) + buffer[index + 1]);
            index += 2;

            question.Class = (RecordClass)((buffer[index] << 8) + buffer[index + 1]);
            index += 2;

            return question;
        }

        /// <summary>
        /// Decodes a possibly compressed name at index. Index moves past the name as stored at that
        /// spot, never past bytes reached through a pointer. Without a pointer, 01 a 02 bc 00 gives
        /// a.bc and advances index by 6, counting the zero terminator. With a pointer after the
        /// first label, 01 a C0 0C, index advances 2 for the label plus 2 for the pointer, and
        /// reading continues at offset 12.
        /// </summary>
        private static string ReadName(Span<byte> buffer, ref int index)
        {
            StringBuilder sb = new StringBuilder();
            int ptr = index;
            int start = index;

            bool ptrUsed = false;

            int length = 0;
            while (buffer[ptr] != 0)
            {
                if ((buffer[ptr] & 0b1100_0000) != 0)
                {
                    // Only the first pointer sets the advance, because later hops lie outside the
                    // record being read.
                    if (!ptrUsed)
                        index += length + 2;
                    ptrUsed = true;
                    // The low six bits of this byte and the whole next byte form a 14-bit offset
                    // from the start of the message.
                    ptr = ((buffer[ptr] & 0b0011_1111) << 8) + buffer[ptr + 1];
                    // A pointer must refer to a name before the one being read, so the walk ends.
                    if (ptr >= start)
                        throw new InvalidDataException("Compression pointer does not refer to a prior name.");
                    // Moving start to the target means every later hop must land even further
                    // back.
                    start = ptr;
                    continue;
                }

                var segmentLength = buffer[ptr];
                length += 1 + segmentLength;
                var segment = Encoding.ASCII.GetString(buffer.Slice(ptr + 1, segmentLength).ToArray());
                if (sb.Length > 0)
                    sb.Append('.');
                sb.Append(segment);

                ptr += 1 + segmentLength;
            }

            length++; //To count the last one

            if (!ptrUsed)
                index += length;

            return sb.ToString();
        }

        /// <summary>
        /// Header fields are read big-endian from bytes 0 to 11. Questions must be read before
        /// answers, because each section begins where the previous one ended.
        /// </summary>
        private void Parse(Span<byte> buffer)
        {
            ID = (ushort)((buffer[0] << 8) + buffer[1]);
            var flag = buffer[2];

            QR = (flag & 0x80) != 0;
            OPCODE = (byte)(flag & 0b_0111_1000);
            AA = (flag & 0b_0000_0100) != 0;
            TC = (flag & 0b_0000_0010) != 0;
            RD = (flag & 0b_0000_0001) != 0;

            flag = buffer[3];
            RA = (flag & 0x80) != 0;
            Z = (flag & 0x40) != 0;
            AD = (flag & 0x20) != 0;
            CD = (flag & 0x10) != 0;
            // The low four bits of the fourth byte give the response code, which the merging
            // constructor uses to pick successful messages.
            RCODE = (RCodes)(flag & 0x0F);

            QuestionsCount = (buffer[4] << 8) + buffer[5];
            AnswersCount = (buffer[6] << 8) + buffer[7];
            AuthorityRecordsCount = (buffer[8] << 8) + buffer[9];
            AdditionalRecordsCount = (buffer[10] << 8) + buffer[11];

            List<DnsQuestion> questions = new List<DnsQuestion>();
            int index = 12;
            // Exactly QuestionsCount questions and AnswersCount answers are read. A count larger
            // than the buffer can hold makes indexing throw.
            for (int i = 0; i < QuestionsCount; i++)
            {
                questions.Add(ReadQuestion(buffer, ref index));
            }
            Questions = questions.ToArray();

            List<DnsAnswer> answers = new List<DnsAnswer>();
            for (int i = 0; i < AnswersCount; i++)
            {
                answers.Add(ReadAnswer(buffer, ref index));
            }
            Answers = answers;
        }
    }
}
