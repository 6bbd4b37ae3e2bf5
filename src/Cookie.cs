/*
 * Holds the name, value, domain and expiry of one cookie, each readable and replaceable through a
 * getter and setter pair. The constructor sets only the name and value. Until their setters are
 * called, the domain is null and the expiry is default(DateTime), which is DateTime.MinValue.
 */
using System;
using System.Net;

using UnityEngine;

using LitJson;

internal sealed class Cookie
{
    private string cookieName;
    private string cookieValue;
    private string cookieDomain;
    private System.DateTime cookieExpires;

    internal Cookie( string key, string value )
    {
        cookieName = key;
        cookieValue = value;
    }

    internal string GetName()
    {
        return cookieName;
    }

    internal void SetName( string key )
    {
        cookieName = key;
    }

    internal string GetValue()
    {
        return cookieValue;
    }

    internal void SetValue( string value )
    {
        cookieValue = value;
    }

    internal string GetDomain()
    {
        return cookieDomain;
    }

    internal void SetDomain( string value )
    {
        cookieDomain = value;
    }

    internal System.DateTime GetExpires()
    {
        return cookieExpires;
    }

    internal void SetExpires( System.DateTime value )
    {
        cookieExpires = value;
    }

}
