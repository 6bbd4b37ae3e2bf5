/*
 * Creates SocketConnection objects for RedirectFollower, marks each one keep-alive and connects it
 * before returning it. OpenOrReuse keeps the current connection only while it is still connected
 * to the same host, compared case-insensitively. Otherwise it disconnects the old one and opens a
 * new one, so callers must go on with the returned object.
 */
using System;
using System.Timers;

internal sealed class ConnectionFactory
{
   public ConnectionFactory()
   {
   }

   internal SocketConnection Open(System.Uri targetUri, System.Uri proxyUri)
   {
      return CreateConnection(targetUri, proxyUri);
   }

   internal SocketConnection OpenOrReuse(System.Uri targetUri, System.Uri proxyUri, SocketConnection current)
   {
      // 本次请求的 HOST 相同并且连接有效时
      if(current != null)
      {
         // Scheme and port are not compared, so a hop from one port to another on the same host
         // reuses the same socket.
         if(current.IsConnected() && current.TargetUri().Host.ToLower() == targetUri.Host.ToLower())
         {
            return current;
         }

         // 已经建立了连接然后关闭
         current.Disconnect();
      }

      return CreateConnection(targetUri, proxyUri);
   }

   internal SocketConnection CreateConnection(System.Uri targetUri, System.Uri proxyUri)
   {
      // 对象实例化
      SocketConnection connection = new SocketConnection(this, targetUri, proxyUri);

      connection.KeepAlive(true);
      connection.Connect();

      return connection;
   }
}
