/*
 * Checks the image decoders that DecoderFactory picks by file extension, using the test images
 * read from the ads folder beside the test assembly. It covers a PNG written bottom row first into
 * a larger texture, a small palette PNG, a GIF stepped frame by frame, and a JPG, and it also
 * checks that a JPG decoder refuses three bytes that are no image.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class DecoderTests
{
	/// <summary>The decoder DecoderFactory picks for the file's extension, with the file read in.</summary>
	private static IImageDecoder Decoder(string file, AdContent.ImageFormat expected)
	{
		AdContent.ImageFormat type;
		IImageDecoder decoder = DecoderFactory.CreateDecoder(Path.GetExtension(file), out type);
		Assert.Equal(expected, type);
		Assert.True(decoder.SaveStream(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "ads", file))));
		return decoder;
	}

	[Fact]
	public void PngDecoderWritesTheImageBottomRowFirst()
	{
		IImageDecoder png = Decoder("banner.png", AdContent.ImageFormat.PNG);
		Texture2D texture = new Texture2D(512, 256);
		// Save gives -1 for this still image and HasMore stays false, whereas the GIF below gives
		// 500 and reports more frames.
		Assert.Equal(-1, png.Save(texture));
		// Row 0 is the bottom row: (0, 0) is the banner's bottom-left corner (blue), and (299,
		// 249) is the top-right corner of its 300 x 250 area (red).
		Assert.Equal(new Color32(0, 0, 255, 255), texture.GetPixel32(0, 0));
		Assert.Equal(new Color32(255, 0, 0, 255), texture.GetPixel32(299, 249));
		Assert.False(png.HasMore);

		// A 2 x 1 PNG of 2-bit palette indices 0 and 1; the palette's entries are 8-bit.
		AdContent.ImageFormat type;
		IImageDecoder indexed = DecoderFactory.CreateDecoder(".png", out type);
		Assert.True(indexed.SaveStream(new MemoryStream(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABAgMAAACJTJcZAAAABlBMVEX/AAAzZpnd+q4LAAAACklEQVR4nGMQAAAAEgARpVbHTgAAAABJRU5ErkJggg=="))));
		texture = new Texture2D(2, 1);
		indexed.Save(texture);
		Assert.Equal(new Color32(255, 0, 0, 255), texture.GetPixel32(0, 0));
		Assert.Equal(new Color32(51, 102, 153, 255), texture.GetPixel32(1, 0));
	}

	[Fact]
	public void GifDecoderStepsThroughItsFrames()
	{
		IImageDecoder gif = Decoder("frames.gif", AdContent.ImageFormat.GIF);
		Assert.True(gif.HasMore);
		Assert.Equal(180, gif.Width);
		Texture2D texture = new Texture2D(256, 256);
		// Each call to Save writes the next frame: red, then green at (179, 149), the top-right
		// pixel of the 180 x 150 image, then a frame whose corner (0, 0) is blue.
		Assert.Equal(500, gif.Save(texture));
		Assert.Equal(new Color32(255, 0, 0, 255), texture.GetPixel32(179, 149));
		gif.Save(texture);
		Assert.Equal(new Color32(0, 255, 0, 255), texture.GetPixel32(179, 149));
		gif.Save(texture);
		Assert.Equal(new Color32(0, 0, 255, 255), texture.GetPixel32(0, 0));
	}

	[Fact]
	public void TextureDecoderReadsJpg()
	{
		IImageDecoder jpg = Decoder("photo.jpg", AdContent.ImageFormat.JPG);
		Texture2D texture = new Texture2D(1024, 128);
		jpg.Save(texture);
		// JPEG is lossy, so the orange pixel is checked within ranges and not for exact values.
		Color32 orange = texture.GetPixel32(727, 89);
		Assert.InRange(orange.r, 250, 255);
		Assert.InRange(orange.g, 160, 170);
		Assert.False(jpg.SaveStream(new MemoryStream(new byte[] { 1, 2, 3 })));
	}
}
