/*
 * Maps cookie names to Cookie objects for one host. AddOrUpdate ignores a cookie whose value is
 * null or empty. For a name already present it copies only the new value into the stored cookie,
 * so that cookie keeps its domain and expiry.
 */
using System.Collections.Generic;

internal sealed class CookieJar
{

    private Dictionary<string, Cookie> cookies = new Dictionary<string, Cookie>();

    internal Dictionary<string, Cookie>.KeyCollection GetCookieNames()
    {
        return cookies.Keys;
    }

    internal int CookieCount()
    {
        return cookies.Count;
    }

    internal Cookie GetCookie( string key )
    {
        // The dictionary indexer throws KeyNotFoundException for an unknown name, so look names up
        // through GetCookieNames first.
        return cookies[key];
    }

    internal void AddOrUpdate( string key, Cookie value )
    {
        if( value.GetValue() == null || value.GetValue() == string.Empty )
            return;
        if( cookies.ContainsKey( key ) )
        {
            cookies[key].SetValue( value.GetValue() );
        }
        else
        {
            cookies.Add( key, value );
        }
    }
}
