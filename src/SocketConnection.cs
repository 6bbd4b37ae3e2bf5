/*
 * Speaks HTTP over a raw TCP socket. Connect resolves the effective host (the proxy if one is set,
 * otherwise the target) and waits up to timeout for an asynchronous connect. SendRequest or
 * SendRequestWithBody writes the header block from BuildHeader and any body. ReadResponse reads
 * the header bytes one at a time and parses the status and headers. ReadBody then reads either a
 * chunked body or a length-bounded body into an UploadPart. The socket, the timeout and
 * connectDone are shared across these calls with no locking, so they must run in that order.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using TalneVel.Http.Common;
using TalneVel.Http;
using System.Text.RegularExpressions;
using System.Collections.Generic;

#region 'SocketConnection' 类

/// <summary>
/// Socket 自定义连接管理
/// </summary>
internal sealed class SocketConnection
{
   ConnectionFactory factory = null;
   bool keepAlive = false;
   Socket socket = null;
   System.Uri proxyUri = null;
   System.Uri targetUri = null;

   /// <summary>
   /// Socket 连接最长时间
   /// </summary>
   int timeout = 15000;

   /// <summary>
   /// 操作阻止信号
   /// </summary>
   ManualResetEvent connectDone = new ManualResetEvent(false);

   internal SocketConnection(ConnectionFactory factory, Uri targetUri, Uri proxyUri)
   {
      this.factory = factory;
      this.targetUri = targetUri;
      this.proxyUri = proxyUri;
   }

   /// <summary>
   /// 获取初始请求 URI
   /// </summary>
   /// <returns></returns>
   internal Uri TargetUri()
   {
      return targetUri;
   }

   internal ConnectionFactory Factory()
   {
      return factory;
   }

   /// <summary>
   /// Connect dials this address, while BuildHeader still names targetUri's host. With a proxy set,
   /// the socket reaches the proxy but the request names the target.
   /// </summary>
   internal Uri EffectiveUri()
   {
      if(proxyUri != null)
      {
         return proxyUri;
      }
      else
      {
         return targetUri;
      }
   }

   /// <summary>
   /// Socket.Connected reflects the last operation, so a close by the peer may not show here until
   /// a send or receive fails.
   /// </summary>
   internal bool IsConnected()
   {
      return socket != null && socket.Connected;
   }

   /// <summary>
   /// The event is set before EndConnect, so a failed connect still wakes Connect, which then sees
   /// the socket unconnected. The failure itself is not thrown on the callback's thread.
   /// </summary>
   internal void OnConnected(System.IAsyncResult result)
   {
      connectDone.Set();

      // 获取属于这个异步操作的 Socket
      Socket client = (Socket)result.AsyncState;

      // 完成连接请求
      try
      {
         client.EndConnect(result);
      }
      catch(Exception)
      {
      }
   }

   /// <summary>
   /// Only the first address that DNS returns is tried, and a failed lookup throws from
   /// GetHostEntry instead of returning.
   /// </summary>
   internal void Connect()
   {
      // 远程节点
      // 创建了一个 IPEndPoint 实例用以标示这个远程节点
      // 需要提供节点的 IP 地址和端口号
      IPEndPoint endPoint = new IPEndPoint(Dns.GetHostEntry(EffectiveUri().Host).AddressList[0], EffectiveUri().Port);

      // 实例化套接字(节点的寻址协议,流式socket方式,TCP协议)
      socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

      // 设置套接字选项
      socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
      // Both timeouts are 15000 ms, so each blocking Send or Receive waits at most 15 s.
      socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, timeout);

      // 开始连接请求
      connectDone.Reset();
      // The socket is passed as the state so OnConnected can call EndConnect on it. connectDone
      // was reset just before this, so an earlier signal cannot release the wait.
      socket.BeginConnect(endPoint, new AsyncCallback(OnConnected), socket);

      // 阻塞当前线程
      connectDone.WaitOne(timeout);

      // 判断操作超时
      if(socket.Connected == false)
      {
         // With no connection after the wait, the socket is closed without an exception, so
         // callers must check IsConnected.
         socket.Close();
      }
   }

   /// <summary>
   /// 关闭Socket连接
   /// </summary>
   internal void Disconnect()
   {
      if(socket != null)
      {
         // The field keeps its closed socket, so IsConnected turns false through Connected rather
         // than through a null check.
         socket.Close();
      }
   }

   internal bool IsKeepAlive()
   {
      return keepAlive;
   }

   internal void KeepAlive(bool value)
   {
      keepAlive = value;
   }

   internal void CloseUnlessKeepAlive(HttpResponse response)
   {
      WebHeaderCollection headers = response.Headers();
      // The socket stays open when either of two table-named headers, lowercased, equals one table
      // value. Otherwise it is closed. The keepAlive field plays no part in this choice.
      if((headers[StringTable.Get(-660582253)] != null && headers[StringTable.Get(-660582253)].ToLower() == StringTable.Get(-660582238)) || (headers[StringTable.Get(-660582223)] != null && headers[StringTable.Get(-660582223)].ToLower() == StringTable.Get(-660582238)))
      {
         // 长连接
         return;
      }

      // 关闭连接
      Disconnect();
   }

   internal void SendRequest(UriRequest request)
   {
      // 检查是否拥有有效的远程连接
      if(IsConnected() == false)
      {
         // A closed or never-opened connection throws here instead of reconnecting.
         throw new ConnectionException(StringTable.Get(-660582198));
      }

      // 发送请求
      socket.Send(Encoding.ASCII.GetBytes(BuildHeader(request).ToString()));

      // 阻塞线程直到响应数据有效或超时
      int waited = 0;

      // Polls every 100 ms for at most timeout/100 = 150 rounds, about 15 s, and stops early once
      // bytes arrive. No error is raised on timeout.
      while(socket.Available <= 0 && waited < timeout / 100)
      {
         waited++;
         Thread.Sleep(100);
      }
   }

   internal void SendRequestWithBody(UriRequest request, IHttpBody body, bool expectContinue)
   {
      // 检查是否拥有有效的远程连接
      if(IsConnected() == false)
      {
         throw new ConnectionException(StringTable.Get(-660582198));
      }

      // 写入请求头
      string headerText = BuildHeader(request).ToString();
      // Headers are sent as ASCII, so any non-ASCII character in a header becomes '?'.
      byte[] headerBytes = Encoding.ASCII.GetBytes(headerText);

      // 获取 Body 体数据
      byte[] bodyBytes = body.GetBytes();

      // 发送请求头
      SendAll(headerBytes, 0, headerBytes.Length, timeout);

      if(expectContinue == true)
      {
         // 阻塞线程直到服务端响应数据异常或超时
         // Expect: 100-continue
         // 请求消息体数据量过大，由服务端确定是否允许请求端发送要求，服务端响应的确认消息，
         // 响应消息中包含了 Content-Type 和 Content-Length 等响应实体头信息
         // 如果请求端收到了100消息响应或在超时时间过去之后请求才发送消息体
         // 如果服务端不接受则响应 417 Expectation Failed 消息
         WaitForData(2000);

         // The interim response is checked only if one arrived within the 2 s wait. Any status
         // other than 100, such as 417, stops the send with HttpStatusException, whose reason is
         // the request URI.
         if(socket.Available > 0)
         {
            // 获取服务端响应
            HttpResponse interim = ReadResponse();

            if(interim == null)
            {
               // 链路异常
               throw new ConnectionException(StringTable.Get(-660582198));
            }

            // Expect: 100-continue
            // 收到 100 状态后请求端必须立即发送数据体，如果是其它的响应状态码，则直接抛出异常
            if(interim.StatusCode() != 100)
            {
               // 不允许
               throw new HttpStatusException(interim.StatusCode(), request.Uri().AbsoluteUri);
            }
         }
      }

      // 分块发送 Body 体数据
      byte[] data = bodyBytes;
      // Chunks are capped at the socket's send buffer size. For example, 20000 bytes with an 8192
      // buffer are sent as 8192, 8192 and 3616. An empty body sends nothing.
      int bufferSize = socket.SendBufferSize;
      int chunkSize = (data.Length <= bufferSize) ? data.Length : bufferSize;
      int offset = 0;

      while(offset < data.Length)
      {
         int count = (chunkSize >= data.Length - offset) ? data.Length - offset : chunkSize;

         SendAll(data, offset, count, timeout);
         offset += chunkSize;
      }
   }

   /// <summary>
   /// 判断操作超时
   /// </summary>
   /// <param name="milliseconds">阻塞时间</param>
   void WaitForData(int milliseconds)
   {
      int waited = 0;

      // 阻塞线程直到响应数据有效或超时
      while(socket.Available <= 0 && waited < milliseconds / 100)
      {
         waited++;
         Thread.Sleep(100);
      }
   }

   void SendAll(byte[] buffer, int offset, int size, int limit)
   {
      // The limit covers the whole call across retries: with a limit of 15000, all of size must go
      // out within 15 s of start.
      int start = System.Environment.TickCount;
      int sent = 0;

      do
      {
         if(System.Environment.TickCount > start + limit)
         {
            throw new Exception(StringTable.Get(-660582154));
         }

         try
         {
            // Send may write fewer bytes than asked, so sent grows and the next round sends the
            // rest from offset + sent.
            sent += socket.Send(buffer, offset + sent, size - sent, SocketFlags.None);
         }
         catch(SocketException error)
         {
            // Only these three codes lead to a 30 ms pause and a retry.
            if(error.SocketErrorCode == SocketError.WouldBlock || error.SocketErrorCode == SocketError.IOPending || error.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
            {
               // Socket isn't ready for send data yet, wait and try again.
               Thread.Sleep(30);
            }
            else
            {
               // 其它错误
               throw error;
            }
         }
      }
      while(sent < size);
   }

   /// <summary>
   /// 生成 HTTP 请求报头文本
   /// </summary>
   /// <returns></returns>
   StringBuilder BuildHeader(UriRequest request)
   {
      // 使用可变长字符串
      StringBuilder builder = new StringBuilder();

      // 设置请求头(确定请求类型并完善请求地址)
      builder.AppendLine(request.RequestLine(proxyUri != null));
      // With a proxy the request line carries the absolute URI, while this host line always names
      // targetUri.
      builder.AppendLine(StringTable.Get(-660582393) + targetUri.Host);

      // 使用 WebHeaderCollection 类进行请求头的自定义
      builder.Append(request.Headers());

      // Appending a WebHeaderCollection uses its ToString, which ends each header with CRLF and
      // adds the blank line that closes the header block. For a PostRequest, the Headers() call
      // also fills the two body headers.
      return builder;
   }

   /// <summary>
   /// Returns null only when the socket is not connected. Otherwise it always builds a response; if
   /// nothing arrives, no status line parses and StatusCode stays 0.
   /// </summary>
   internal HttpResponse ReadResponse()
   {
      // 检查是否拥有有效的远程连接
      if(IsConnected() == false)
      {
         // 远程连接不可用
         return null;
      }

      // 连接可用则阻塞线程直到响应数据有效或超时
      WaitForData(timeout);

      HttpResponse response = new HttpResponse();

      // The connection's target is stored so that ResolvedLocation can resolve a relative location
      // against it.
      response.RedirectUri(TargetUri());

      string text = string.Empty;
      WebHeaderCollection headers = new WebHeaderCollection();
      byte[] buffer = new byte[10];

      // Reads one byte per Receive until a line feed ends the text with a table terminator. The
      // body bytes after the header block stay in the socket for ReadBody.
      while(socket.Receive(buffer, 0, 1, SocketFlags.None) > 0)
      {
         text = text + Encoding.ASCII.GetString(buffer, 0, 1);

         if(buffer[0] == 10 && text.EndsWith(StringTable.Get(-660582390)))
         {
            break;
         }
      }

      // 响应头解析
      MatchCollection lines = new Regex(StringTable.Get(-660582369)).Matches(text.TrimEnd(new char[]{'\r', '\n'}));

      // Match 0 is the status line, so headers start at 1. The split limit of 2 keeps colons
      // inside the value, and lines with no colon are skipped.
      for(int i = 1; i < lines.Count; i++)
      {
         string[] parts = lines[i].Value.Split(new char[]{':'}, 2);

         // 添加键值。
         if(parts.Length > 1)
         {
            if(parts[0].Trim().ToLower().Equals(StringTable.Get(-660582366)))
            {
               headers.Add(parts[0].Trim(), parts[1].Trim());
            }
            else
            {
               headers.Add(parts[0].Trim(), parts[1].Trim());
            }
         }
      }

      response.Headers(headers);

      // 解析响应状态码
      if(lines.Count > 0)
      {
         try
         {
            string statusLine = lines[0].Value;
            // The status is the text between the first and second separators. If the second one is
            // missing, second is -1, Substring throws, and the error is rethrown as
            // ConnectionException.
            int first = statusLine.IndexOf(StringTable.Get(-660580539));
            int second = statusLine.IndexOf(StringTable.Get(-660580539), (int)(first + 1));

            response.StatusCode(int.Parse(statusLine.Substring(first + 1, second - first - 1)));
         }
         catch(Exception error)
         {
            throw new ConnectionException(StringTable.Get(-660582351) + error.Message);
         }
      }

      return response;
   }

   internal void ReadBody(HttpResponse response)
   {
      if(IsConnected() == false)
      {
         throw new ConnectionException(StringTable.Get(-660582198));
      }

      string transferEncoding = ResponseReader.ReadSetCookie(response.Headers());

      // The value from ResponseReader.ReadSetCookie is lowercased and, when it equals one table
      // value, selects chunked reading. Any other value, or null, falls through to the
      // length-based read.
      if(transferEncoding != null && transferEncoding.ToLower().Equals(StringTable.Get(-660582289)))
      {
         response.Body(ReadChunkedBody(response));
      }
      else
      {
         int length = ResponseReader.ReadContentLength(response.Headers());

         UploadPart part = new UploadPart();
         // A zero length header means an empty body. With no length header, at most one
         // 10240-byte read is requested, so a longer body is cut short.
         List<byte> data = length == 0 && response.Headers()["Content-Length"] != null ? new List<byte>() : ReadBytes(length > 0 ? length : 10240);

         part.WriteData(data.ToArray());
         // The recorded length is the count of bytes actually read, which is below the header
         // value if the peer stops early.
         part.WriteLength(part.ReadData().Length);

         part.WriteContentType(ResponseReader.ReadContentType(response.Headers()));

         response.Body(part);
      }
   }

   UploadPart ReadChunkedBody(HttpResponse response)
   {
      List<byte> data = new List<byte>();

      UploadPart part = new UploadPart();

      part.WriteLength(0);

      string line = ReadLine();
      int size = ResponseReader.ParseHexOrZero(line);

      if(size > 0)
      {
         part.WriteContentType(ResponseReader.ReadContentType(response.Headers()));

         while(size > 0)
         {
            data.AddRange(ReadBytes(size));

            // 记录数据长度
            part.WriteLength(part.ReadLength() + size);

            // 读取 CRLF
            ReadLine();

            // 读取下一次数据长度
            string next = ReadLine();
            size = ResponseReader.ParseHexOrZero(next);
         }

         part.WriteData(data.ToArray());
      }

      return part;
   }

   /// <summary>
   /// Reads byte by byte until a line feed ends the text with the table terminator, then removes
   /// every copy of that terminator. If the peer closes first, the partial text, possibly empty, is
   /// returned.
   /// </summary>
   string ReadLine()
   {
      // 读取请求体数据
      WaitForData(timeout);

      string text = string.Empty;
      byte[] buffer = new byte[10];

      while(socket.Receive(buffer, 0, 1, SocketFlags.None) > 0)
      {
         text = text + Encoding.ASCII.GetString(buffer, 0, 1);

         if(buffer[0] == 10 && text.EndsWith(StringTable.Get(-660586160)))
         {
            break;
         }
      }

      return text.Replace(StringTable.Get(-660586160), string.Empty);
   }

   /// <summary>
   /// Reads up to length bytes in Receives of at most 10240 bytes. For length 25000 it reads 10240,
   /// then 10240, then asks for the remaining 4520.
   /// </summary>
   List<byte> ReadBytes(long length)
   {
      // 读取请求体数据
      WaitForData(timeout);

      List<byte> result = new List<byte>();
      int bufferSize = 10240;

      if(length < 10240)
      {
         // Short bodies shrink the buffer, so a length of 300 gives a 300-byte buffer.
         bufferSize = (int)length;
      }

      byte[] buffer = new byte[bufferSize];
      long received = 0;
      long total = 0;
      int request = bufferSize;

      while((received = socket.Receive(buffer, 0, request, SocketFlags.None)) > 0)
      {
         total += received;

         // 当前已读数据不足最大缓冲长度
         if(received < bufferSize)
         {
            // 缓冲区中的数据没有全部清空
            byte[] part = new byte[received];

            // Only the received prefix is copied, so leftover bytes from an earlier, fuller read
            // are not added.
            for(int i = 0; i < received; i++)
            {
               part[i] = buffer[i];
            }

            result.AddRange(part);
         }
         else
         {
            // 在指定的数据读取完毕之前
            result.AddRange(buffer);
         }

         // 接收完数据后退出读取
         if(total >= length && length > 0)
         {
               break;
         }

         // 检查最待读取的数据长度
         long remaining = length - total;

         // Shrinking the request keeps the last Receive from taking bytes past the body, which on
         // a kept-alive socket belong to the next response.
         if(remaining < request)
         {
            request = (int)remaining;
         }
      }

      return result;
   }
}
#endregion 'SocketConnection' 类
