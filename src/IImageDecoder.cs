using System.IO;
using UnityEngine;

/// <summary>
/// An image decoder: reads an image from a stream, then writes its frames into a texture.
/// </summary>
internal interface IImageDecoder
{
	int Width { get; }
	int Height { get; }
	bool HasMore { get; }
	string Error { get; }
	bool SaveStream(Stream stream);
	int Save(Texture2D texture);
}
