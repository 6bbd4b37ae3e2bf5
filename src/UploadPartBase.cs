/*
 * Stores an upload body's bytes, file name, length, content type and is-file flag in private
 * fields. Each explicit IHttpBody member forwards to the matching Read or Write method, so access
 * through the interface and direct access both see the same fields. The fields are independent of
 * each other, so setting one never updates another.
 */
using System.Text;

using UnityEngine;

using LitJson;

/// <summary>
/// A stored upload part. The IHttpBody methods map onto it this way: name is the file name.
/// </summary>
internal abstract class UploadPartBase : IHttpBody
{
    private byte[] data;
    private string fileName;
    /// <summary>
    /// -1 marks the length as unset. WriteData does not touch it, so after storing 10 bytes
    /// GetLength still returns -1 until WriteLength is called.
    /// </summary>
    private long length = -1;
    private string contentType;
    private bool isFile = false;

    protected UploadPartBase()
    {
    }
    #region IHttpBody Members

    byte[] IHttpBody.GetBytes()
    {
        return this.ReadData();
    }

    void IHttpBody.SetBytes( byte[] value )
    {
        this.WriteData( value );
    }

    string IHttpBody.GetName()
    {
        return this.ReadFileName();
    }

    void IHttpBody.SetName( string value )
    {
        this.WriteFileName( value );
    }

    long IHttpBody.GetLength()
    {
        return this.ReadLength();
    }

    void IHttpBody.SetLength( long value )
    {
        this.WriteLength( value );
    }

    string IHttpBody.GetContentType()
    {
        return this.ReadContentType();
    }

    void IHttpBody.SetContentType( string value )
    {
        this.WriteContentType( value );
    }


    bool IHttpBody.IsFile()
    {
        return this.ReadIsFile();
    }

    void IHttpBody.SetIsFile( bool value )
    {
        this.WriteIsFile( value );
    }
    #endregion

    internal byte[] ReadData()
    {
        // Arrays are reference types, so the caller and this part share the same array, and
        // changes through either are visible to both.
        return data;
    }

    internal void WriteData( byte[] value )
    {
      data = value;
    }

    internal string ReadFileName()
    {
        return fileName;
    }

    internal void WriteFileName( string value )
    {
      fileName = value;
    }

    internal long ReadLength()
    {
        return length;
    }

    internal void WriteLength( long value )
    {
      length = value;
    }

    internal string ReadContentType()
    {
        return contentType;
    }

    internal void WriteContentType( string value )
    {
      contentType = value;
    }


    internal bool ReadIsFile()
    {
        return isFile;
    }

    internal void WriteIsFile( bool value )
    {
      isFile = value;
    }

}
