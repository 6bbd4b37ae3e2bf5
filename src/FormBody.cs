/*
 * Wraps name/value pairs as an IHttpBody whose bytes are the pairs joined by
 * UrlHelper.AppendFormPairs and then encoded with the given encoding. PostRequest reads the length
 * and content type from it to fill its headers. Every setter ignores its value, so the name, type,
 * bytes and length stay as the constructor left them.
 */
using System.Collections.Generic;
using System.Text;
using TalneVel.Http.Common;
using TalneVel.Http;

/// <summary>
/// Form-encoded request body whose bytes are built once in the constructor, so later changes to the
/// pair list are not reflected.
/// </summary>
internal sealed class FormBody: IHttpBody
{
   Encoding encoding;
   List<NameValuePair> pairs;
   byte[] content;

   internal FormBody(List<NameValuePair> pairs, Encoding encoding)
   {
      this.pairs = pairs;
      this.encoding = encoding;

      StringBuilder builder = new StringBuilder();

      UrlHelper.AppendFormPairs(this.pairs, builder);
      // A null pair list throws in AppendFormPairs' foreach. The stored bytes are the encoded
      // form, so their count can exceed the string length when values hold multi-byte characters.
      content = this.encoding.GetBytes(builder.ToString());
   }

   string IHttpBody.GetName()
   {
      return Name();
   }

   void IHttpBody.SetName(string value)
   {
   }

   string IHttpBody.GetContentType()
   {
      return ContentType();
   }

   void IHttpBody.SetContentType(string value)
   {
   }

   byte[] IHttpBody.GetBytes()
   {
      return Content();
   }

   void IHttpBody.SetBytes(byte[] value)
   {
   }

   long IHttpBody.GetLength()
   {
      // PostRequest reads the length to fill its length header.
      return ContentLength();
   }

   void IHttpBody.SetLength(long value)
   {
   }

   bool IHttpBody.IsFile()
   {
      return IsFile();
   }

   void IHttpBody.SetIsFile(bool value)
   {
   }

   internal string Name()
   {
      // A form body has no part name, so the name is always null.
      return null;
   }

   internal void Name(string value)
   {
   }

   internal string ContentType()
   {
      // The content type is one fixed table string and does not depend on the encoding passed in.
      return StringTable.Get(-660585771);
   }

   internal void ContentType(string value)
   {
   }

   internal byte[] Content()
   {
      return content;
   }

   internal void Content(byte[] value)
   {
   }

   internal long ContentLength()
   {
      if(content != null)
      {
         // This is the byte count after encoding, which GetLength hands to PostRequest.
         return content.GetLongLength(0);
      }
      else
      {
         return 0;
      }
   }

   internal void ContentLength(long value)
   {
   }

   internal bool IsFile()
   {
      return false;
   }

   internal void IsFile(bool value)
   {
   }
}
