/*
 * Immutable pairing of question names with answer records; both lists are set once in the
 * constructor.
 */
namespace UnifiedSDK.Tunnel.Model.Common.Networking.Dns;

using UnifiedSDK.Tunnel.Model.Common.Networking.Dns.Client;

internal sealed class DnsResponse
{
    /// <summary>
    /// A shared instance built from zero-length arrays, so it has no questions and no answers.
    /// </summary>
    public static readonly DnsResponse Empty = new(Array.Empty<string>(), Array.Empty<DnsAnswer>());

    public DnsResponse(IReadOnlyList<string> questions, IReadOnlyList<DnsAnswer> answers)
    {
        this.Answers = answers;
        this.Questions = questions;
    }

    public IReadOnlyList<string> Questions { get; }

    public IReadOnlyList<DnsAnswer> Answers { get; }
}
