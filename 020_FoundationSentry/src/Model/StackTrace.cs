/*
 * Holds the frames of a stack trace, serialized to JSON as "frames".
 */
using Newtonsoft.Json;

namespace Foundation.Sentry.Model
{
    public class StackTrace
    {
        [JsonProperty("frames")]
        public StackFrame[] StackFrames
        {
            get;
            set;
        }

        public StackTrace()
        {
            // Starts as an empty array, so StackFrames is never null on a new instance.
            this.StackFrames = System.Array.Empty<StackFrame>();
        }
    }
}
