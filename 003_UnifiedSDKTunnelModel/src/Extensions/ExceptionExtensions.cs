/*
 * Builds multi-line text describing an exception and its InnerException chain. An optional base
 * message comes first, then one line per exception giving its type name and message. Each nesting
 * level is indented four more spaces.
 */
using System;
using System.Text;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class ExceptionExtensions
    {
        internal static string GetUnhandledExceptionErrorMessage(this Exception e, string baseMessage = null)
        {
            var sb = new StringBuilder();
            
            if (baseMessage != null)
            {
                sb.AppendLine(baseMessage);
            }
            
            mp(sb, e, 0);
            
            return sb.ToString();
        }
        
        static internal void mp(StringBuilder sb, Exception e, int level)
        {
            // Level 0 gets 4 spaces. Level 1 gets 8 spaces plus the "Inner " prefix, for example "
            // Inner Exception: System.IO.IOException; \"...\"".
            string pad = new string(' ', (level+1)*4);

            sb.Append(pad);
            
            if (level > 0)
                sb.Append("Inner ");
            
            sb.AppendLine($"Exception: {e.GetType().FullName}; \"{e.Message}\"");
            
            // Only InnerException is followed. For an AggregateException that is just its first
            // inner exception.
            if (e.InnerException != null)
                mp(sb, e.InnerException, level + 1);
        }
    }
}
