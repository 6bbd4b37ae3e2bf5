using System;
using TalneVel.Http.Common;
using TalneVel.Http;

/// <summary>
/// A parsed response; RedirectUri holds the request target, which is used to resolve relative
/// Location headers.
/// </summary>
internal sealed class HttpResponse: RequestBase
{
   int statusCode = 0;
   System.Uri redirectUri = null;
   IHttpBody body = null;

   internal HttpResponse()
   {
   }

   internal int StatusCode()
   {
      return statusCode;
   }

   internal void StatusCode(int value)
   {
      statusCode = value;
   }

   internal Uri RedirectUri()
   {
      return redirectUri;
   }

   internal void RedirectUri(Uri value)
   {
      redirectUri = value;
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
   /// Returns an empty string, never null, when there is no location header.
   /// </summary>
   internal string ResolvedLocation()
   {
      string location;

      if(Headers() != null && Headers()[StringTable.Get(-660582270)] != null)
      {
         try
         {
            // An absolute location parses directly; a relative one, a root-relative path too,
            // throws here and is resolved against redirectUri in the catch.
            location = new Uri(Headers()[StringTable.Get(-660582270)], UriKind.RelativeOrAbsolute).AbsoluteUri;
         }
         catch
         {
            // 重定向 URL 不完整获取到的是相对 URL
            location = new Uri(redirectUri, Headers()[StringTable.Get(-660582270)]).AbsoluteUri;
         }
      }
      else
      {
         return string.Empty;
      }

      return location;
   }
}
