using System.IO;
using UnityEngine;

/// <summary>
/// A target that stores downloaded content from a stream or a texture.
/// </summary>
internal interface IContentSink
{
	int GetSize();
	bool SaveStream(Stream stream);
	int Save(Texture2D texture);
}
