/*
 * A multipart form part loaded from a file. The constructor reads the whole file into memory, or
 * uses an empty array when the file is null. BuildBytes writes the part header from UrlHelper,
 * then the raw bytes, then a line break.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal sealed class FileFormEntry : IFormEntry
{
    private string name;
    private string value;
    private byte[] content;
    private string contentType = null;

    internal FileFormEntry( string name, string value, FileInfo file, string contentType )
        : this( name, value, file )
    {
        this.contentType = contentType;
    }

    internal FileFormEntry( string name, string value, FileInfo file )
    {
        this.name = name;
        this.value = value;
        this.content = null;
        if( file == null )
        {
            this.content = new byte[0];
        }
        else
        {
            // FileMode.Open throws if the file does not exist, so a missing file fails at
            // construction rather than when the body is built.
            BinaryReader br = new BinaryReader( file.Open( FileMode.Open, FileAccess.Read ) );
            // ReadBytes takes an int count, so the stream length is cast to int.
            try { content = br.ReadBytes( (int)br.BaseStream.Length ); }
            finally { br.Dispose(); }
        }
    }

    byte[] IFormEntry.ToBytes( string boundary )
    {
        return this.BuildBytes( boundary );
    }


    internal byte[] BuildBytes( string boundary )
    {
        List<byte> terminator = new List<byte>();
        // The text/plain header is used when there is no content or no usable type. Example: an
        // empty file given the type image/png still gets the text/plain header.
        if( this.content.Length == 0 || this.contentType == null || this.contentType.Equals( string.Empty ) )
            terminator.AddRange( Encoding.ASCII.GetBytes( UrlHelper.BuildPartHeaderWithType( name, value, boundary, "Content-Type: text/plain; charset=UTF-8" ) ) );
        else
            terminator.AddRange( Encoding.ASCII.GetBytes( UrlHelper.BuildPartHeaderWithType( name, value, boundary, this.contentType ) ) );
        terminator.AddRange( this.content );
        // The trailing CRLF ends the part before the next boundary line, which the next entry or
        // the closing boundary writes.
        terminator.AddRange( Encoding.ASCII.GetBytes( "\r\n" ) );
        return terminator.ToArray();
    }
}
