/*
 * Collects IFormEntry parts and serializes them into a multipart/form-data body. The boundary is
 * chosen once, in the constructor. Each entry renders its own part using that boundary, and a
 * closing boundary follows the last entry. ReadContentType embeds the same boundary, so the header
 * and the body always agree.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using LitJson;

/// <summary>
/// Builds a multipart/form-data body from its entries. The IHttpBody setters do nothing, so the
/// body can only be read.
/// </summary>
internal sealed class MultipartBuilder : IHttpBody
{
    private static string boundaryChars = "-_1234567890abcdefghijklmnopqrstuvwxyz";
    private List<IFormEntry> entries = new List<IFormEntry>();
    private string boundary;

    internal MultipartBuilder() { GenerateBoundary(); }

    #region IHttpBody Members

    string IHttpBody.GetName()
    {
        return this.ReadFileName();
    }

    void IHttpBody.SetName( string value )
    {
    }

    string IHttpBody.GetContentType()
    {
        return this.ReadContentType();
    }

    void IHttpBody.SetContentType( string value )
    {
    }

    byte[] IHttpBody.GetBytes()
    {
        return this.ReadData();
    }

    void IHttpBody.SetBytes( byte[] value )
    {
    }

    long IHttpBody.GetLength()
    {
        return this.ReadLength();
    }

    void IHttpBody.SetLength( long value )
    {
    }

    bool IHttpBody.IsFile()
    {
        return this.ReadIsFile();
    }

    void IHttpBody.SetIsFile( bool value )
    {
    }
    #endregion

    internal void AddEntry( IFormEntry value )
    {
        entries.Add( value );
    }

    internal string ReadFileName()
    {
        // The body has no file name and ReadIsFile reports false, so it is always handled as
        // in-memory form data.
        return null;
    }

    internal void WriteFileName( string value )
    {
    }

    internal string ReadContentType()
    {
        return "multipart/form-data; boundary=" + boundary;
    }

    internal void WriteContentType( string value )
    {
    }

    /// <summary>
    /// The body is rebuilt from the entries on every call, so entries added later are included, and
    /// ReadLength pays for a full serialization.
    /// </summary>
    internal byte[] ReadData()
    {
        List<byte> buf = new List<byte>();
        foreach( IFormEntry entry in entries )
        {
            buf.AddRange( entry.ToBytes( boundary ) );
        }
        // With no entries the result is an empty array, with no closing boundary.
        if( entries.Count > 0 )
            buf.AddRange( Encoding.ASCII.GetBytes( UrlHelper.BuildClosingBoundary( boundary ) ) );

        return buf.ToArray();
    }

    internal void WriteData( byte[] value )
    {
    }

    internal long ReadLength()
    {
        return this.ReadData().Length;
    }

    internal void WriteLength( long value )
    {
    }

    internal bool ReadIsFile()
    {
        return false;
    }

    internal void WriteIsFile( bool value )
    {
    }

    private void GenerateBoundary()
    {
        // The seed is the millisecond component of the current time (0 to 999), so builders
        // created in the same millisecond draw the same boundary.
        System.Random rng = new System.Random( System.DateTime.Now.Millisecond );
        StringBuilder boundryBuilder = new StringBuilder( "----" );
        for( int i = 0; i < 14; i++ )
        {
            // Next(n) returns 0 to n-1. With the 38 characters above, the index ranges over 0 to
            // 36. The boundary is "----" plus 14 drawn characters, 18 characters in all.
            boundryBuilder.Append( boundaryChars[rng.Next( boundaryChars.Length - 1 )] );
        }
        boundary = boundryBuilder.ToString();
    }
}
