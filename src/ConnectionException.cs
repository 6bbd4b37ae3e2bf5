/*
 * Exception SocketConnection throws when no link is live or a status line fails to parse.
 */
using System;

internal sealed class ConnectionException: Exception
{
   internal ConnectionException(string message)
      :base(message)
   {
   }

   internal ConnectionException(string message, Exception inner)
      :base(message, inner)
   {
   }
}
