/*
 * POST request that always reports a body, so SocketConnection sends it through
 * SendRequestWithBody. Its request line uses the URI as it is, with no merging of Parameters.
 * Reading Headers() fills two headers taken from the body. ExpectsContinue is true only when one
 * table-named header equals one table value; SocketConnection then waits for an interim response
 * before sending the body.
 */
using System;
using System.Net;
using TalneVel.Http.Common;
using TalneVel.Http;

internal sealed class PostRequest: UriRequest
{
   IHttpBody body = null;

   internal PostRequest()
   {
   }

   internal PostRequest(Uri uri)
      :this()
   {
      Uri(uri);
   }

   static readonly string method = StringTable.Get(-660580515);

   internal override string Method()
   {
      return method;
   }

   internal override string RequestLine(bool absolute)
   {
      string path = null;

      if(absolute == true)
      {
         // Unlike GetRequest, Parameters set on this request are not added to the path.
         path = Uri().AbsoluteUri;
      }
      else
      {
         path = Uri().PathAndQuery;
      }

      return Method() + StringTable.Get(-660580539) + path + StringTable.Get(-660580531);
   }

   internal override IHttpBody Body()
   {
      return body;
   }

   internal override void Body(IHttpBody value)
   {
      body = value;
   }

   /// <summary>
   /// This is true even when no body is set. Callers must assign Body before sending, because
   /// SendRequestWithBody reads the bytes from it.
   /// </summary>
   internal override bool HasBody()
   {
      return true;
   }

   internal override WebHeaderCollection Headers()
   {
      // Reading Headers() writes into the collection, filling only empty or missing values so
      // values set by the caller win. The length comes from the body's GetLength, and the type
      // from GetContentType.
      if(base.Headers() != null && body != null)
      {
         // An empty string counts as missing, so only a header the caller gave a non-empty value
         // keeps that value.
         if(base.Headers()[StringTable.Get(-660586228)] == null || base.Headers()[StringTable.Get(-660586228)] == string.Empty)
         {
            base.Headers()[StringTable.Get(-660586228)] = body.GetLength().ToString();
         }

         if(base.Headers()[StringTable.Get(-660585985)] == null || base.Headers()[StringTable.Get(-660585985)] == string.Empty)
         {
            base.Headers()[StringTable.Get(-660585985)] = body.GetContentType();
         }
      }

      return base.Headers();
   }

   internal override void Headers(WebHeaderCollection value)
   {
      base.Headers(value);
   }

   internal override bool ExpectsContinue()
   {
      if(base.Headers() != null)
      {
         // Equals compares case-sensitively, and a missing header gives false.
         return base.Headers()[StringTable.Get(-660580510)] != null && base.Headers()[StringTable.Get(-660580510)].Equals(StringTable.Get(-660580491));
      }
      else
      {
         return false;
      }
   }
}
