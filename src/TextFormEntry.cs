/*
 * A text form field. Its whole part, built by UrlHelper.BuildPartHeader from the name, value and
 * boundary, is encoded with the encoding given to the constructor.
 */
using System.Text;

using UnityEngine;

using LitJson;


internal sealed class TextFormEntry : IFormEntry
{
    private Encoding encoding;
    private string name;
    private string value;

    internal TextFormEntry( Encoding enc, string name, string value )
    {
        this.encoding = enc;
        this.name = name;
        this.value = value;
    }

    byte[] IFormEntry.ToBytes( string boundary )
    {
        // The header and the value are both in the chosen encoding. FileFormEntry, by contrast,
        // writes its header as ASCII.
        return this.encoding.GetBytes( UrlHelper.BuildPartHeader( name, value, boundary ) );
    }
}
