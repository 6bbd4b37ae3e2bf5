using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using TalneVel;

#region Publics
#endregion

#region Internals
internal sealed partial class AdContent : IDisposable
{
	private AdSpaceCategory category;
	internal string Url = string.Empty;
	internal string LocalPath = string.Empty;
	internal byte[] Bytes = null;
	internal IContentSink Bundle = null;
	internal AssetBundleCreateRequest BundleRequest = null;
	internal Texture Texture2 = null;
	internal int Width = 0;
	internal int Height = 0;
	internal TextureFormat Format = TextureFormat.DXT1;
	internal ImageFormat Kind = ImageFormat.NONE;
	private FileStream fileStream = null;
	private List<AdSpace> spaces = new List<AdSpace>();
	private List<AdSpaceBinding> bindings = new List<AdSpaceBinding>();
	private DownloadStatus downloadStatus = DownloadStatus.NONE;
	private int retryCount = 0;
	private ContentStatus status = ContentStatus.IDLE;
	private Vector2 scale = Vector2.one;
	private int contactCount = 0;
	private int totalContactCount = 0;
	private float contactStart = 0;
	private float contactDuration = 0;
	private int contactState = 0;
	internal bool IsReady = false;
	internal AdSpace Space = null;
	private bool isPrefixed = false;
	private float lastUpdate = 0;
	private int frameIndex = -1;

	/// <summary>
	/// A null url throws here, before any field is set. isPrefixed depends only on how the url
	/// starts, and the new content begins with exactly one binding.
	/// </summary>
	internal AdContent(string url, AdSpaceCategory category, TextureFormat format, int width, int height, AdSpaceBinding binding) {
		isPrefixed = url.StartsWith(StringTable.DecodeString(-660583293));
		Url = url;
		Width = width;
		Height = height;
		Format = format;
		this.category = category;
		bindings.Add(binding);
	}

	~AdContent() {
		Dispose();
	}

	/// <summary>
	/// This can run twice, once explicitly and once from the finalizer. The second pass finds
	/// fileStream null, so it only resets the fields again.
	/// </summary>
	public void Dispose() {
		lock(this) {
			if(fileStream != null) {
				fileStream.Close();
				if(!Application.isWebPlayer) {
					File.Delete(LocalPath);
				}
			}
			downloadStatus = DownloadStatus.NONE;
			status = ContentStatus.IDLE;
			Bytes = null;
		}

		// Visibility content keeps its Url, its category and its contact counters, so its stats
		// survive a reset. Any other category is cleared completely.
		Url = category != AdSpaceCategory.AD_VISIBILITY ? string.Empty : Url;
		LocalPath = string.Empty;
		Bytes = null;
		Bundle = null;
		BundleRequest = null;
		Texture2 = null;
		Width = 0;
		Height = 0;
		Format = TextureFormat.DXT1;
		Kind = ImageFormat.NONE;
		// This resets category before the check below. The check still works, because only
		// visibility content keeps its category.
		category = category != AdSpaceCategory.AD_VISIBILITY ? AdSpaceCategory.UNDEFINED : category;
		fileStream = null;
		spaces.Clear();
		bindings.Clear();
		downloadStatus = DownloadStatus.NONE;
		retryCount = 0;
		// The status ends as NONE, not the IDLE set inside the lock.
		status = ContentStatus.NONE;
		scale = Vector2.one;
		if(category != AdSpaceCategory.AD_VISIBILITY) {
			contactCount = 0;
			totalContactCount = 0;
			contactStart = 0;
			contactDuration = 0;
			contactState = 0;
		}
		IsReady = false;
		Space = null;
		isPrefixed = false;
		lastUpdate = 0;
		frameIndex = -1;
	}

	public override bool Equals(object obj) {
		return this == obj as AdContent;
	}

	/// <summary>
	/// The hash changes when Dispose clears Url, so do not keep a content in a hashed collection
	/// across Dispose.
	/// </summary>
	public override int GetHashCode() {
		return Url.GetHashCode();
	}

	/// <summary>
	/// Equality is by Url only. Two contents with the same Url are equal, and so are two disposed
	/// non-visibility contents, since both have an empty Url.
	/// </summary>
	public static bool operator==(AdContent left, AdContent right) {
		if(ReferenceEquals(left, right)) {
			return true;
		}

		if((object)left == null || (object)right == null) {
			return false;
		}

		return left.Url == right.Url;
	}

	public static bool operator!=(AdContent left, AdContent right) {
		return !(left == right);
	}
}
#endregion
