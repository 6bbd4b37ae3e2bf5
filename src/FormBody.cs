using System.Collections.Generic;
using System.Text;
using TalneVel.Http.Common;
using TalneVel.Http;

/// <summary>
/// Form-encoded request body whose bytes are built once in the constructor, so later changes to the
/// pair list are not reflected. The IStoredRecord members map onto this body: name is the content
/// type, label is Name(), timestamp is the content length and the flag is chunking.
/// </summary>
internal sealed class FormBody: IStoredRecord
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
      // Encoding after escaping means the byte count, and so the length header a post request
      // derives from it, matches what is sent.
      content = this.encoding.GetBytes(builder.ToString());
   }

   string IStoredRecord.GetName()
   {
      return ContentType();
   }

   /// <summary>
   /// Setters through the interface are ignored; the body is read-only after construction.
   /// </summary>
   void IStoredRecord.SetName(string value)
   {
   }

   string IStoredRecord.GetLabel()
   {
      return Name();
   }

   void IStoredRecord.SetLabel(string value)
   {
   }

   byte[] IStoredRecord.GetBytes()
   {
      return Content();
   }

   void IStoredRecord.SetBytes(byte[] value)
   {
   }

   long IStoredRecord.GetTimestamp()
   {
      // The timestamp slot carries the content length, which PostRequest reads to fill its length
      // header.
      return ContentLength();
   }

   void IStoredRecord.SetTimestamp(long value)
   {
   }

   bool IStoredRecord.GetFlag()
   {
      return IsChunked();
   }

   void IStoredRecord.SetFlag(bool value)
   {
   }

   internal string ContentType()
   {
      return null;
   }

   internal void ContentType(string value)
   {
   }

   internal string Name()
   {
      return StringTable.Get(-660585771);
   }

   internal void Name(string value)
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
      // A null content array reports zero length instead of throwing.
      if(content != null)
      {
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

   internal bool IsChunked()
   {
      return false;
   }

   internal void IsChunked(bool value)
   {
   }
}
