using System.IO;
using UnityEngine;

/// <summary>
/// A target that stores downloaded content from a stream or a texture.
/// </summary>
internal interface IContentSink
{
	int Width { get; }
	int Height { get; }
	bool HasMore { get; }
	string Error { get; }
	bool SaveStream(Stream stream);
	int Save(Texture2D texture);
}
