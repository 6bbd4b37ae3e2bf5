/*
 * A concrete UploadPartBase that adds nothing, so stored upload parts can be created.
 */
using UnityEngine;

using LitJson;

internal sealed class UploadPart : UploadPartBase
{
    public UploadPart()
    {
    }
}
