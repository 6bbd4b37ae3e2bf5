/*
 * Request base that adds a target URI, null until assigned, and hooks for the method and request
 * line.
 */
using System;

internal abstract class UriRequest: RequestBase
{
   Uri uri = null;

   protected UriRequest()
   {
   }

   internal Uri Uri()
   {
      return uri;
   }

   internal void Uri(Uri value)
   {
      uri = value;
   }

   internal abstract string Method();
   internal abstract string RequestLine(bool absolute);
}
