/*
 * Converts a caught exception into an ExceptionDto tree, and an ExceptionDto back into
 * ExceptionData with a stack trace. ToModelException and RecursiveInnerExceptions call each other,
 * so every level of nested inner exceptions becomes a nested DTO.
 */
using Foundation.Annotations;
using System;
using System.Collections.Generic;
using Foundation.Common.Extensions;
using System.Linq;

namespace Foundation.Sentry.Model
{
    public static class ModelExtensions
    {
      public static ExceptionDto ToModelException<TException>(this TException exception) where TException : Exception
      {
        Check.NotNull(exception, nameof (exception));
        // Each child is converted by calling ToModelException again, so recursion ends only at
        // exceptions with no inner exceptions.
        IEnumerable<ExceptionDto> source = exception.RecursiveInnerExceptions<TException>();
        return new ExceptionDto()
        {
          Type = exception.GetType().ToString(),
          Message = exception.Message,
          StackTrace = exception.StackTrace,
          InnerExceptions = source.ToReadOnlyList<ExceptionDto>()
        };
      }

        private static IEnumerable<ExceptionDto> RecursiveInnerExceptions<TException>(
          this TException exception) where TException : Exception
      {
        if (exception is AggregateException ex)
        {
          // For an AggregateException, every wrapped exception becomes a child, and then the
          // InnerException check below still runs.
          foreach (Exception innerException in ex.InnerExceptions)
            yield return innerException.ToModelException<Exception>();
        }
        if (exception.InnerException != null)
          yield return exception.InnerException.ToModelException<Exception>();
      }

      public static ExceptionData ToException(this ExceptionDto exception)
      {
        // The frames are reversed, so the last DTO frame becomes the first StackFrame. A null DTO
        // or null Frames leaves this null.
        StackFrame[] frames = exception?.Frames?
          .Select(frame => new StackFrame()
          {
            MethodName = frame.MethodName,
            FileName = frame.FileName,
            LineNumber = frame.LineNumber
          })
          .Reverse()
          .ToArray();
        return new ExceptionData()
        {
          Type = exception?.Type ?? string.Empty,
          Message = exception?.Message ?? string.Empty,
          StackTrace = frames != null ? new StackTrace() { StackFrames = frames } : null
        };
      }
    }
}
