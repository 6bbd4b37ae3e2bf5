/*
 * GET request whose request line carries the Parameters dictionary, appended to the URI as an
 * escaped query string. RequestLine joins the method, a separator, the path and a trailer, all
 * taken from table strings. When absolute is true, which BuildHeader passes when a proxy is set,
 * the full URI is sent; otherwise only the path and query are sent.
 */
using System;
using System.Text;
using TalneVel.Http.Common;
using TalneVel.Http;

internal sealed class GetRequest: UriRequest
{
   internal GetRequest()
   {
   }

   internal GetRequest(System.Uri uri)
      :this()
   {
      Uri(uri);
   }

   static readonly string method = StringTable.Get(-660580545);

   internal override string Method()
   {
      return method;
   }

   internal override string RequestLine(bool absolute)
   {
      Uri target = AppendParameters(Uri());
      string path = null;

      if(absolute == true)
      {
         path = target.AbsoluteUri;
      }
      else
      {
         path = target.PathAndQuery;
      }

      return Method() + StringTable.Get(-660580539) + path + StringTable.Get(-660580531);
   }

   /// <summary>
   /// 当存在请求字符串参数(GET模式)时，整合数据为完整的 URL(GET模式)
   /// </summary>
   /// <param name="baseUri">基 URL 地址</param>
   /// <returns>完整的 URL(GET模式)</returns>
   private Uri AppendParameters(Uri baseUri)
   {
      // With no parameters the base URI comes back unchanged, so no '?' is added.
      if(Parameters().Count > 0)
      {
         // 初始 Url
         string url = baseUri.AbsoluteUri;
         StringBuilder builder = new StringBuilder();

         builder.Append(url);

         // 处理连接符('?' 与 '&')
         if(url.IndexOf('?') < 0)
         {
            // URL 中不存在 ? 无连接符，添加'?'
            builder.Append('?');
         }
         else
         {
            builder.Append('&');
         }

         // 添加请求字符串参数
         int index = 1;

         foreach(string key in Parameters().Keys)
         {
            // Only the values are escaped; keys are appended raw.
            builder.Append(key + '=' + UnityEngine.WWW.EscapeURL(Parameters()[key]));

            // index counts from 1, so with three parameters '&' follows the first and the second
            // but not the third.
            if(index < Parameters().Count)
            {
               builder.Append('&');
            }

            index++;
         }

         return new Uri(builder.ToString());
      }

      return baseUri;
   }
}
