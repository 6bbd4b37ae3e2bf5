/*
 * Sends a UriRequest over a SocketConnection and follows redirects with new GET requests. One
 * CookieStore is shared across hops, so cookies set by one response go out with the next request.
 * Without a StatusQueue it follows 301 and 302 up to maxRedirects times. With a queue it takes one
 * entry per response, records the status and the resolved location in it, and goes on while
 * entries remain. The last response is kept in response, and the connection is closed in a finally
 * block.
 */
using System;
using TalneVel.Http;
using TalneVel.Http.Common;

internal sealed class RedirectFollower
{
   CookieStore cookies = new CookieStore();
   Uri requestUri = null;
   /// <summary>
   /// The default of 1 lets one hop be followed when MaxRedirects is never called.
   /// </summary>
   int maxRedirects = 1;
   UriRequest request = null;
   HttpResponse response = null;

   public RedirectFollower()
   {
   }

   /// <summary>
   /// This value is given to the factory as the proxy URI of every connection.
   /// </summary>
   internal void RequestUri(Uri uri)
   {
      requestUri = uri;
   }

   internal void MaxRedirects(int count)
   {
      maxRedirects = count;
   }

   internal int MaxRedirects()
   {
      return maxRedirects;
   }

   internal void Request(UriRequest value)
   {
      request = value;
   }

   internal UriRequest Request()
   {
      return request;
   }

   internal HttpResponse Send()
   {
      response = Process(request, null);

      return response;
   }

   internal HttpResponse Response()
   {
      return response;
   }

   internal HttpResponse SendRequest(UriRequest value)
   {
      response = Process(value, null);

      return response;
   }

   internal HttpResponse Execute(UriRequest value, StatusQueue statuses)
   {
      response = Process(value, statuses);

      return response;
   }

   private HttpResponse Process(UriRequest request, StatusQueue statuses)
   {
      HttpResponse result = null;
      ConnectionFactory factory = new ConnectionFactory();
      // If the connect fails, pending starts false and the loop never runs, so Process returns
      // null.
      SocketConnection connection = factory.Open(request.Uri(), requestUri);
      bool pending = connection.IsConnected();
      StatusQueue.StatusEntry entry = null;
      string location = null;
      int status = 0;
      int redirects = 0;

      try
      {
         while(pending)
         {
            try
            {
               result = SendOn(connection, request);
               location = result.ResolvedLocation();
               status = result.StatusCode();

               // A 100 interim response is replaced by reading the next response on the same
               // connection.
               if(status == 100)
               {
                  // 收到 100 Continue 继续接收响应信息
                  result = ReceiveResponse(connection);
                  location = result.ResolvedLocation();
                  status = result.StatusCode();
               }

               if(statuses != null)
               {
                  entry = statuses.Dequeue();
                  entry.Set(status, location);
                  // The queue sets how long the chain is: three entries mean three responses are
                  // read, each one sent to the previous location.
                  pending = !statuses.IsEmpty();
               }
               else
               {
                  // With maxRedirects 1, a first 302 gives 0 < 1, so one hop is followed. A second
                  // 302 gives 1 < 1, which is false, so that 302 response is returned.
                  pending = ((redirects < maxRedirects) && ((status == 301) || (status == 302)));
                  redirects++;
               }

               if(pending)
               {
                  // Each hop is a new GET with no body, parameters or headers from the original
                  // request. OpenOrReuse may hand back the same socket when the host matches.
                  request = new GetRequest(new Uri(location));
                  connection = factory.OpenOrReuse(request.Uri(), requestUri, connection);
               }
            }
            catch(Exception error)
            {
               throw error;
            }
         }
      }
      finally
      {
         if(connection.IsConnected())
         {
            connection.Disconnect();
         }
      }

      return result;
   }

   private HttpResponse SendOn(SocketConnection connection, UriRequest request)
   {
      // Stored cookies are attached before every send, including the redirect hops.
      cookies.AttachCookies(request);

      if(request.HasBody())
      {
         connection.SendRequestWithBody(request, request.Body(), request.ExpectsContinue());
      }
      else
      {
         connection.SendRequest(request);
      }

      return ReceiveResponse(connection);
   }

   private HttpResponse ReceiveResponse(SocketConnection connection)
   {
      HttpResponse received = connection.ReadResponse();

      if(received != null)
      {
         cookies.StoreCookies(received);

         connection.ReadBody(received);

         // After an interim 100 the socket stays open so the final response can be read on it.
         if(received.StatusCode() != 100)
         {
            connection.CloseUnlessKeepAlive(received);
         }
      }

      return received;
   }

   private string DescribeUri(Uri uri)
   {
      if(uri != null)
      {
         return uri.AbsoluteUri;
      }
      else
      {
         return string.Empty;
      }
   }
}
