// Written for the callers in 014 (no file held it): one question of the connection survey and its
// follow-up questions (the answers to choose from).
using System.Collections.Generic;

namespace Foundation.ServiceDiscovery.Configuration.Survey
{
    public class Question
    {
        public string Code { get; set; }

        public QuestionType Type { get; set; }

        public string Message { get; set; }

        public IReadOnlyCollection<Question> Children { get; set; } = new List<Question>();
    }

    public enum QuestionType
    {
        Rate,
        Text
    }
}
