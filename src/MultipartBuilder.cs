using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using LitJson;

/// <summary>
/// Builds a multipart/form-data body from its entries. The IStoredRecord setters do nothing, so the
/// record can only be read.
/// </summary>
internal sealed class MultipartBuilder : IStoredRecord
{
    private static string boundaryChars = "-_1234567890abcdefghijklmnopqrstuvwxyz";
    private List<ITextEncoder> entries = new List<ITextEncoder>();
    private string boundary;

    internal MultipartBuilder() { GenerateBoundary(); }

    #region IStoredRecord Members

    string IStoredRecord.GetName()
    {
        return this.ReadFileName();
    }

    void IStoredRecord.SetName( string value )
    {
    }

    string IStoredRecord.GetLabel()
    {
        return this.ReadContentType();
    }

    void IStoredRecord.SetLabel( string value )
    {
    }

    byte[] IStoredRecord.GetBytes()
    {
        return this.ReadData();
    }

    void IStoredRecord.SetBytes( byte[] value )
    {
    }

    long IStoredRecord.GetTimestamp()
    {
        return this.ReadLength();
    }

    void IStoredRecord.SetTimestamp( long value )
    {
    }

    bool IStoredRecord.GetFlag()
    {
        return this.ReadIsFile();
    }

    void IStoredRecord.SetFlag( bool value )
    {
    }
    #endregion

    internal void AddEntry( ITextEncoder value )
    {
        entries.Add( value );
    }

    internal string ReadFileName()
    {
        return null;
    }

    internal void WriteFileName( string a )
    {
    }

    internal string ReadContentType()
    {
        // The header carries the same boundary that separates the parts in ReadData.
        return "multipart/form-data; boundary=" + boundary;
    }

    internal void WriteContentType( string a )
    {
    }

    /// <summary>
    /// The body is rebuilt on every call. The closing boundary is added only when there is at least
    /// one entry.
    /// </summary>
    internal byte[] ReadData()
    {
        List<byte> buf = new List<byte>();
        foreach( ITextEncoder param in entries )
        {
            buf.AddRange( param.ToAsciiBytes( boundary ) );
        }
        if( entries.Count > 0 )
            buf.AddRange( Encoding.ASCII.GetBytes( UrlHelper.WrapQuoted( boundary ) ) );

        return buf.ToArray();
    }

    internal void WriteData( byte[] a )
    {
    }

    /// <summary>
    /// Builds the whole body just to count its bytes.
    /// </summary>
    internal long ReadLength()
    {
        return this.ReadData().Length;
    }

    internal void WriteLength( long a )
    {
    }

    internal bool ReadIsFile()
    {
        return false;
    }

    internal void WriteIsFile( bool a )
    {
    }

    private void GenerateBoundary()
    {
        // Seeded only from the current millisecond (0–999), so two builders made in the same
        // millisecond get the same boundary.
        System.Random rng = new System.Random( System.DateTime.Now.Millisecond );
        StringBuilder boundryBuilder = new StringBuilder( "----" );
        for( int i = 0; i < 14; i++ )
        {
            // Next has an exclusive upper bound, so the last character, 'z', is never picked. The
            // boundary is "----" plus 14 characters.
            boundryBuilder.Append( boundaryChars[rng.Next( boundaryChars.Length - 1 )] );
        }
        boundary = boundryBuilder.ToString();
    }
}
