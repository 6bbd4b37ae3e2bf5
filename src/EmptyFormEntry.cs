/*
 * A form entry that adds no content: ToBytes returns null for any boundary.
 */
using UnityEngine;

internal sealed class EmptyFormEntry : IFormEntry
{
    public EmptyFormEntry()
    {
    }

    byte[] IFormEntry.ToBytes( string boundary )
    {
        return null;
    }
}
