/*
 * Pairs an exception with a user message; the constructor throws ArgumentException unless the
 * exception is non-null or the message is non-blank.
 */
using System;

namespace Structure
{
  public class ErrorItem
  {
    public ErrorItem(Exception exception, string message)
    {
      if (string.IsNullOrWhiteSpace(message) && exception == null)
      {
        throw new ArgumentException("At least one argument must be set.");
      }

      Exception = exception;
      UserMessage = message;
    }

    public Exception Exception { get; private set; }

    public string UserMessage { get; private set; }
  }
}
