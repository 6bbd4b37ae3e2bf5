/*
 * String helpers for query strings, form bodies, boundary-framed part headers, charset lookup and
 * cookie headers. ParseQuery splits a URL's query into a case-insensitive dictionary.
 * AppendFormPairs joins pairs for FormBody and escapes only the values. GetEncoding maps a
 * Content-Type's charset to an Encoding, with UTF-8 as the fallback. JoinHeaders and
 * ParseHeaderLine turn a CookieJar into header text and parse header text back into it.
 */
using System;
using System.Text;
using System.Collections.Generic;
using TalneVel.Http.Common;
using TalneVel.Http;

/// <summary>
/// 请求字符串获取类
/// </summary>
internal sealed class UrlHelper
{
   public UrlHelper()
   {
   }

   internal static Dictionary<string, string> ParseQuery(string url)
   {
      // A URL with no '?' returns null, not an empty dictionary.
      if(url.IndexOf('?') < 0)
      {
         return null;
      }

      string query = url.Substring(url.IndexOf('?') + 1);

      if(query != null)
      {
         // Everything after the first '?' is the query. 'p?a=1&b=2&c' gives {a:1, b:2}; 'c' is
         // dropped because it has no single '=', and values are not unescaped.
         string[] items = query.Split(new char[]{'&'});

         if(items.Length > 0)
         {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            foreach(string item in items)
            {
               string[] pair = item.Split(new char[]{'='});

               if(pair != null && pair.Length == 2)
               {
                  // Add throws on a repeated key, including keys that differ only in case, as in
                  // 'a=1&A=2'.
                  result.Add(pair[0], pair[1]);
               }
            }

            return result;
         }
      }

      return null;
   }

   internal static string ExtractToken(string text)
   {
      string token = string.Empty;

      // The first marker must appear after index 0. A marker at the very start yields an empty
      // token.
      if(text.IndexOf(StringTable.Get(-660582287)) > 0)
      {
         int start = text.IndexOf(StringTable.Get(-660582001)) + 64;
         int end = text.IndexOf(StringTable.Get(-660581944), start);

         // If the end marker is not found, end is -1 and Substring throws.
         token = text.Substring(start, end - start);
      }

      return token;
   }

   /// <summary>
   /// 请求报文生成
   /// </summary>
   /// <param name="pairs">名字和值数组</param>
   /// <param name="builder">StringBuilder</param>
   internal static void AppendFormPairs(List<NameValuePair> pairs, StringBuilder builder)
   {
      int index = 0;

      foreach(NameValuePair pair in pairs)
      {
          builder.Append(pair.GetName() + StringTable.Get(-660581936) + UnityEngine.WWW.EscapeURL(pair.GetValue()));

         // No '&' follows the last pair, and an empty list appends nothing.
         if (index < pairs.Count - 1)
         {
            builder.Append('&');
         }

         index++;
      }
   }

   /// <summary>
   /// Returns a boundary start line, then prefix, name, suffix, value and a line ending, all table
   /// strings around the arguments. No closing boundary is added; BuildClosingBoundary provides
   /// that.
   /// </summary>
   internal static string BuildPartHeader(string name, string value, string boundary)
   {
      StringBuilder builder = new StringBuilder();
      string start = StringTable.Get(-660581928) + boundary + StringTable.Get(-660586160);
      string prefix = StringTable.Get(-660581905);
      string suffix = StringTable.Get(-660582126);

      builder.Append(start);
      builder.Append(prefix + name + suffix + value + StringTable.Get(-660586160));

      return builder.ToString();
   }

   internal static string BuildPartHeaderWithType(string name, string fileName, string boundary, string contentType)
   {
      // Null name and file name become empty strings. A null contentType also turns into nothing
      // under string concatenation.
      if(name == null)
      {
         name = string.Empty;
      }

      if(fileName == null)
      {
         fileName = string.Empty;
      }

      StringBuilder builder = new StringBuilder();
      string start = StringTable.Get(-660581928) + boundary + StringTable.Get(-660586160);
      string prefix = StringTable.Get(-660581905);
      string suffix = StringTable.Get(-660582106) + fileName + StringTable.Get(-660582094) + contentType + StringTable.Get(-660582390);

      builder.Append(start);
      builder.Append(prefix + name + suffix);

      return builder.ToString();
   }

   internal static string BuildClosingBoundary(string boundary)
   {
      // Meant to follow the last part; it differs from the start line only in its table suffix.
      return StringTable.Get(-660581928) + boundary + StringTable.Get(-660582070);
   }

   /// <summary>
   /// 根据 Http 头信息获取 Charset 信息
   /// </summary>
   /// <param name="contentType">Http 头信息</param>
   /// <returns>Charset</returns>
   internal static Encoding GetEncoding(string contentType)
   {
      Encoding encoding = null;
      // A missing charset and a name that Encoding.GetEncoding rejects both yield UTF-8. A null
      // contentType throws inside ExtractCharset at ToUpper.
      string charset = ExtractCharset(contentType);

      if(charset != null && charset != string.Empty)
      {
         try
         {
            encoding = Encoding.GetEncoding(charset);
         }
         catch
         {
            // 不支持的编码格式默认返回 UTF-8
            encoding = Encoding.UTF8;
         }
      }
      else
      {
         // 最广泛的编码格式
         encoding = Encoding.UTF8;
      }

      return encoding;
   }

   /// <summary>
   /// 获取 Http 响应头信息里的 ContentType 里的 charset 的值
   /// </summary>
   /// <param name="text">ContentType 的 Http 响应头信息</param>
   /// <returns>Charset 的值</returns>
   static string ExtractCharset(string text)
   {
      // The whole text is uppercased, so the charset comes back uppercase; Encoding.GetEncoding
      // matches names without regard to case.
      text = text.ToUpper();

      // The last occurrence of the key is used, and the next separator after it marks where the
      // value starts.
      int position = text.LastIndexOf(StringTable.Get(-660582051));

      if(position == -1)
         return string.Empty;

      position = text.IndexOf(StringTable.Get(-660581936), position);

      if(position == -1)
         return string.Empty;
      position++;

      text = text.Substring(position).Trim();
      int end = text.Length;

      // end becomes the earliest of four table-string delimiters, so trailing parameters are cut
      // off. When none is found, the rest of the text is the charset.
      int found = text.IndexOf(StringTable.Get(-660582033));

      if(found != -1)
         end = found;
      found = text.IndexOf(StringTable.Get(-660581944));

      if(found != -1 && found < end)
         end = found;
      found = text.IndexOf(StringTable.Get(-660583347));

      if(found != -1 && found < end)
         end = found;
      found = text.IndexOf(StringTable.Get(-660582025));

      if(found != -1 && found < end)
         end = found;

      return text.Substring(0, end).Trim();
   }

   internal static string JoinHeaders(CookieJar jar)
   {
      // A null or empty jar returns null, so callers can leave the header out.
      if(jar != null && jar.CookieCount() > 0)
      {
         int index = 0;
         StringBuilder builder = new StringBuilder();

         foreach(string name in jar.GetCookieNames())
         {
            // Values are not escaped, and pairs are joined by ';' with no space.
            builder.Append(name + StringTable.Get(-660581936) + jar.GetCookie(name).GetValue());

            if(index < jar.CookieCount() - 1)
            {
               builder.Append(';');
            }

            index++;
         }

         return builder.ToString();
      }
      else
      {
         return null;
      }
   }

   internal static void ParseHeaderLine(string line, CookieJar jar)
   {
      if(line == null || line == string.Empty || jar == null)
      {
         return;
      }

      // Only the first ';' segment is used, split at its first '='. 'id=a=b; Path=/' stores id
      // with the value 'a=b', and the attributes are ignored.
      string[] parts = line.Split(new char[]{';'});

      if(parts != null && parts.Length > 0)
      {
         string first = parts[0];

         int separator = first.IndexOf('=');

         if(separator != -1)
         {
            string name = first.Substring(0, separator).Trim();
            string value = first.Substring(separator + 1).Trim();

            // A name already in the jar has its cookie replaced.
            jar.AddOrUpdate(name, new Cookie(name, value));
         }
      }
   }
}
