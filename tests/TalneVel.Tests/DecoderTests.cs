using System;
using System.IO;
using UnityEngine;
using Xunit;

public class DecoderTests
{
	private static Stream Ad(string file) { return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "ads", file)); }

	[Fact]
	public void PngDecoderWritesTheImageBottomRowFirst()
	{
		AdContent.ImageFormat type;
		IContentSink png = DecoderFactory.CreateDecoder(".png", out type);
		Assert.Equal(AdContent.ImageFormat.PNG, type);
		Assert.True(png.SaveStream(Ad("banner.png")));
		Texture2D texture = new Texture2D(512, 256);
		Assert.Equal(-1, png.Save(texture));
		Assert.Equal(new Color32(0, 0, 255, 255), texture.GetPixel32(0, 0));
		Assert.Equal(new Color32(255, 0, 0, 255), texture.GetPixel32(299, 249));
		Assert.False(png.HasMore);
	}

	[Fact]
	public void GifDecoderStepsThroughItsFrames()
	{
		AdContent.ImageFormat type;
		IContentSink gif = DecoderFactory.CreateDecoder(".gif", out type);
		Assert.Equal(AdContent.ImageFormat.GIF, type);
		Assert.True(gif.SaveStream(Ad("frames.gif")));
		Assert.True(gif.HasMore);
		Assert.Equal(180, gif.Width);
		Texture2D texture = new Texture2D(256, 256);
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
		AdContent.ImageFormat type;
		IContentSink jpg = DecoderFactory.CreateDecoder(".jpg", out type);
		Assert.True(jpg.SaveStream(Ad("photo.jpg")));
		Texture2D texture = new Texture2D(1024, 128);
		jpg.Save(texture);
		Color32 orange = texture.GetPixel32(727, 89);
		Assert.InRange(orange.r, 250, 255);
		Assert.InRange(orange.g, 160, 170);
		Assert.False(jpg.SaveStream(new MemoryStream(new byte[] { 1, 2, 3 })));
	}
}
