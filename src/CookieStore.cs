/*
 * Keeps one CookieJar per host name. StoreCookies parses each Set-Cookie header of a response into
 * the jar for the host of the response's RedirectUri, creating that jar on first use.
 * AttachCookies adds a single Cookie header, built by UrlHelper from the jar for the request's
 * host.
 */
using System.Collections.Generic;
using System.Net;

internal sealed class CookieStore
{
    private Dictionary<string, CookieJar> jars = new Dictionary<string, CookieJar>();

    internal void AttachCookies( UriRequest req )
    {
        string key = req.Uri().Host;
        // A host with no jar gets no Cookie header at all.
        if( jars.ContainsKey( key ) )
        {
            CookieJar cookies = jars[req.Uri().Host];

            if( cookies != null )
            {
                req.Headers().Add( "Cookie", UrlHelper.JoinHeaders( cookies ) );
            }
        }
    }

    internal void StoreCookies( HttpResponse response )
    {
        // The lock keeps two responses from the same new host from both adding a jar, which would
        // throw on the duplicate key.
        lock( this )
        {
            System.Uri key = response.RedirectUri();
            CookieJar cookies = null;
            if( jars.ContainsKey( key.Host ) )
                cookies = jars[key.Host];
            else
            {
                cookies = new CookieJar();
                jars.Add( key.Host, cookies );
            }
            // A response without Set-Cookie headers still leaves an empty jar registered for its
            // host.
            string[] header = response.Headers().GetValues( "SET-COOKIE" );
            if( header != null )
            {
                foreach( string setCookie in header )
                {
                    //Set-Cookie: <cookie-name>=<cookie-value>
                    UrlHelper.ParseHeaderLine( setCookie, cookies );
                }
            }
        }
    }
}
