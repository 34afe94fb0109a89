// Written for the callers in 014 (no file held it): the connection-rating survey (its id and first
// question); Empty stands for no survey configured.
using System;

namespace Foundation.ServiceDiscovery.Configuration.Survey
{
    public class ConnectionRating : IEquatable<ConnectionRating>
    {
        public static readonly ConnectionRating Empty = new ConnectionRating();

        public string Id { get; set; }

        public Question Question { get; set; }

        public bool Equals(ConnectionRating other) =>
            other != null && string.Equals(Id, other.Id, StringComparison.Ordinal) && Equals(Question, other.Question);

        public override bool Equals(object obj) => Equals(obj as ConnectionRating);

        public override int GetHashCode() => Id?.GetHashCode(StringComparison.Ordinal) ?? 0;
    }
}
