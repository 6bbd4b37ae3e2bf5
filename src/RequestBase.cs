/*
 * Shared base for requests and responses. It holds a header collection and a parameter dictionary;
 * both are non-null at first, but the setters can replace them with null. Body, ExpectsContinue
 * and HasBody default to null, false and false until a subclass overrides them.
 */
using System.Net;
using System.Collections.Generic;

internal abstract class RequestBase
{
   WebHeaderCollection headers = new WebHeaderCollection();
   Dictionary<string, string> parameters = new Dictionary<string, string>();

   protected RequestBase()
   {
   }

   internal virtual WebHeaderCollection Headers()
   {
      return headers;
   }

   internal virtual void Headers(WebHeaderCollection value)
   {
      headers = value;
   }

   internal Dictionary<string, string> Parameters()
   {
      return parameters;
   }

   internal void Parameters(Dictionary<string, string> value)
   {
      parameters = value;
   }

   internal virtual IHttpBody Body()
   {
      return null;
   }

   internal virtual void Body(IHttpBody value)
   {
   }

   internal virtual bool ExpectsContinue()
   {
      return false;
   }

   internal virtual bool HasBody()
   {
      return false;
   }
}
