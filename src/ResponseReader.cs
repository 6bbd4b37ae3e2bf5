/*
 * Static helpers for reading HTTP responses. DecodeText decodes a body with the encoding that
 * UrlHelper derives from its content type. The header readers return the header value, or null or
 * 0 when the collection or the header is missing. ParseHexOrZero turns hex text into an int, and
 * falls back to 0 for null or unparsable text.
 */
using System;
using System.Net;
using System.Text;

using UnityEngine;

using LitJson;

internal sealed class ResponseReader
{
    public ResponseReader()
    {
    }

    /// <summary>
    /// The text is decoded with the encoding named by the body's content type. A null body or null
    /// bytes give an empty string.
    /// </summary>
    internal static string DecodeText( IHttpBody response )
    {
        if( response != null && response.GetBytes() != null )
        {
            Encoding enc = UrlHelper.GetEncoding( response.GetContentType() );
            return enc.GetString( response.GetBytes() );
        }
        return string.Empty;
    }

    internal static string ReadContentType( WebHeaderCollection header )
    {
        if( header != null && header["Content-Type"] != null )
        {
            return header["Content-Type"];
        }
        return null;
    }

    internal static int ReadContentLength( WebHeaderCollection header )
    {
        if( header != null && header["Content-Length"] != null )
        {
            // int.Parse throws on a non-numeric Content-Length. Nothing here catches it, unlike
            // ParseHexOrZero.
            return int.Parse( header["Content-Length"] );
        }
        return 0;
    }

    internal static string ReadSetCookie( WebHeaderCollection header )
    {
        if( header != null && header["Set-Cookie"] != null )
        {
            // The collection indexer joins repeated headers with commas, so several Set-Cookie
            // headers come back as one string.
            return header["Set-Cookie"];
        }
        return null;
    }

    internal static int ParseHexOrZero( string text )
    {
        if( text == null )
            return 0;
        int value;
        try
        {
            // HexNumber accepts no 0x prefix. Examples: "1A" gives 26, "0x1A" fails and gives 0,
            // and "FFFFFFFF" gives -1.
            value = int.Parse( text, System.Globalization.NumberStyles.HexNumber );
        }
        catch
        {
            value = 0;
        }
        return value;
    }
}
