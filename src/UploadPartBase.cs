using System.Text;

using UnityEngine;

using LitJson;

/// <summary>
/// A stored upload part. The IStoredRecord methods map onto it this way: timestamp is the length,
/// label is the content type, and name is the file name.
/// </summary>
internal abstract class UploadPartBase : IStoredRecord
{
    private byte[] data;
    private string fileName;
    /// <summary>
    /// -1 means the length has not been set.
    /// </summary>
    private long length = -1;
    private string contentType;
    private bool isFile = false;

    protected UploadPartBase()
    {
    }
    #region IStoredRecord Members

    byte[] IStoredRecord.GetBytes()
    {
        return this.ReadData();
    }

    void IStoredRecord.SetBytes( byte[] value )
    {
        this.WriteData( value );
    }

    string IStoredRecord.GetName()
    {
        return this.ReadFileName();
    }

    void IStoredRecord.SetName( string value )
    {
        this.WriteFileName( value );
    }

    long IStoredRecord.GetTimestamp()
    {
        return this.ReadLength();
    }

    void IStoredRecord.SetTimestamp( long value )
    {
        this.WriteLength( value );
    }

    string IStoredRecord.GetLabel()
    {
        return this.ReadContentType();
    }

    void IStoredRecord.SetLabel( string value )
    {
        this.WriteContentType( value );
    }


    bool IStoredRecord.GetFlag()
    {
        return this.ReadIsFile();
    }

    void IStoredRecord.SetFlag( bool value )
    {
        this.WriteIsFile( value );
    }
    #endregion

    internal byte[] ReadData()
    {
        return data;
    }

    internal void WriteData( byte[] a )
    {
      data = a;
    }

    internal string ReadFileName()
    {
        return fileName;
    }

    internal void WriteFileName( string a )
    {
      fileName = a;
    }

    internal long ReadLength()
    {
        return length;
    }

    internal void WriteLength( long a )
    {
      length = a;
    }

    internal string ReadContentType()
    {
        return contentType;
    }

    internal void WriteContentType( string a )
    {
      contentType = a;
    }


    internal bool ReadIsFile()
    {
        return isFile;
    }

    internal void WriteIsFile( bool a )
    {
      isFile = a;
    }

}
