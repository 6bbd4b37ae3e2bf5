using UnityEngine;

using LitJson;
using Pngcs;

/// <summary>
/// A concrete upload part with no extra behaviour.
/// </summary>
internal sealed class UploadPart : UploadPartBase
{
    public UploadPart()
    {
    }
}
