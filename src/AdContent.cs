using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using TalneVel;
using TalneVel.Utils;

#region Publics
#endregion

#region Internals
internal sealed partial class AdContent : IDisposable
{
	private AdSpaceCategory category;
	internal string Url = string.Empty;
	internal string LocalPath = string.Empty;
	internal byte[] Bytes = null;
	internal IImageDecoder Decoder = null;
	internal AssetBundleCreateRequest BundleRequest = null;
	internal Texture Texture = null;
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
		isPrefixed = url.StartsWith(StringTable.Get(-660583293));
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
		Decoder = null;
		BundleRequest = null;
		Texture = null;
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

	internal ContentStatus GetStatus() {
		return status;
	}

	internal AdSpaceCategory GetCategory() {
		return category;
	}

	internal bool IsNoneContent() {
		return isPrefixed;
	}

	/// <summary>
	/// The share of the texture that the image fills, image size over texture size.
	/// </summary>
	internal Vector2 GetScale() {
		return scale;
	}

	internal void AddSpace(AdSpace space) {
		if(!spaces.Contains(space)) {
			spaces.Add(space);
		}
	}

	internal void RemoveSpace(AdSpace space) {
		spaces.Remove(space);
	}

	internal void AddBinding(AdSpaceBinding binding) {
		bindings.Add(binding);
	}

	/// <summary>
	/// Drops the bindings of a space; true when no space holds the content any more.
	/// </summary>
	internal bool Release(AdSpace space) {
		spaces.Remove(space);
		bindings.RemoveAll(b => b.space == space);
		return spaces.Count == 0 && bindings.Count == 0;
	}

	#region contact cycle
	/// <summary>
	/// One space at a time may be exposed to the content: true when no other space holds it.
	/// </summary>
	internal bool CanContact(AdSpace space) {
		return Space == null || Space == space;
	}

	internal void OpenExposure(AdSpace space) {
		if(CanContact(space)) {
			Space = space;
			IsReady = true;
			contactStart = space.DisplayStart;
			contactState = 0;
		}
	}

	internal void AddContactTime(float delta) {
		contactDuration += delta;
	}

	internal void CloseExposure(AdSpace space) {
		if(Space == space) {
			Space = null;
			IsReady = false;
		}
	}

	/// <summary>
	/// A committed contact ends the exposure, so that it leads to no second contact.
	/// </summary>
	internal void CommitExposure(AdSpace space, float time) {
		CloseExposure(space);
	}

	internal void CountImpression() {
		contactCount++;
	}

	internal bool IsVisible() {
		return contactDuration >= AdConfig.ExposureThresholdMax;
	}

	/// <summary>
	/// Counts the open exposure in, once, before a contact is made of it.
	/// </summary>
	internal void UpdateContactStats() {
		if(IsReady && contactState == 0) {
			contactCount++;
			contactState = 1;
		}
	}

	internal int GetContactCount() {
		return contactCount;
	}

	internal float GetContactDuration() {
		return contactDuration;
	}

	/// <summary>
	/// Called once a contact has taken the counts: the next one counts from zero.
	/// </summary>
	internal void ResetContactCount() {
		contactCount = 0;
		contactDuration = 0;
	}

	internal void CommitContact() {
		totalContactCount++;
	}

	internal int GetTotalContactCount() {
		return totalContactCount;
	}

	internal string GetPerformanceText() {
		return "Content: " + Url + "\n" + "Category: " + category + "\n" + "Contacts: " + totalContactCount + "\n"
			+ "Exposures: " + contactCount + "\n" + "Exposure time: " + System.Math.Round(contactDuration, 2) + "\n";
	}
	#endregion

	#region download
	/// <summary>
	/// Downloads the content once, through the ad session queue.
	/// </summary>
	internal void Download(bool cacheable) {
		status = ContentStatus.LOADING;
		downloadStatus = DownloadStatus.LOADING;
		if(cacheable && Utility.GetCachePath() != string.Empty) {
			LocalPath = Path.Combine(Utility.GetCachePath(), ((uint)Url.GetHashCode()).ToString("X8") + GetExtension());
		}
		AdSession.Create(Url, AdSession.RequestMethod.GET, new AdRequestCallback(OnDownloaded), null, null).Start();
	}

	private string GetExtension() {
		return Path.GetExtension(new Uri(Url).AbsolutePath).ToLowerInvariant();
	}

	private void OnDownloaded(AdSession session) {
		HttpResponse response = session.GetResponse();
		downloadStatus = DownloadStatus.DONE;
		if(session.HasFailed() || response == null || response.StatusCode() != 200) {
			Fail(response == null ? 0 : response.StatusCode(), "download failed");
			return;
		}
		Bytes = response.Body().GetBytes();
		Stream stream = new MemoryStream(Bytes);
		if(LocalPath != string.Empty) {
			// A cached content keeps its file open while it lives; Dispose deletes it.
			fileStream = new FileStream(LocalPath, FileMode.Create, FileAccess.ReadWrite);
			fileStream.Write(Bytes, 0, Bytes.Length);
			fileStream.Seek(0, SeekOrigin.Begin);
			stream = fileStream;
		}
		ImageFormat type;
		Decoder = DecoderFactory.CreateDecoder(GetExtension(), out type);
		Kind = type;
		if(Decoder == null || !Decoder.SaveStream(stream)) {
			Fail(response.StatusCode(), Decoder == null ? "unknown image type" : Decoder.Error);
			return;
		}
		Texture2D texture = new Texture2D(Utility.NextPowerOfTwo(Decoder.Width), Utility.NextPowerOfTwo(Decoder.Height), Format, false);
		scale = new Vector2((float)Decoder.Width / texture.width, (float)Decoder.Height / texture.height);
		Kind = Decoder.HasMore ? ImageFormat.FRAMES : ImageFormat.IMAGE;
		Texture = texture;
		StepFrame(AdManager.TimeNow);
		status = ContentStatus.READY;
	}

	private void Fail(int code, string reason) {
		status = ContentStatus.ERROR;
		ReportHelper.SendReport((ReportHelper.ReportCode)code, "Ad content download failed", Url + ": " + reason);
	}

	/// <summary>
	/// Draws the next frame into the texture; Save gives the delay in ms to the one after, -1 at
	/// the end.
	/// </summary>
	private void StepFrame(float time) {
		int delay = Decoder.Save((Texture2D)Texture);
		frameIndex = Kind == ImageFormat.FRAMES && delay >= 0 ? frameIndex + 1 : -1;
		lastUpdate = time + delay / 1000f;
	}

	/// <summary>
	/// Runs once a frame: steps an animation that is due and hands a settled content to the spaces
	/// waiting for it.
	/// </summary>
	internal void Update(float time) {
		if(status == ContentStatus.READY && frameIndex >= 0 && time >= lastUpdate) {
			StepFrame(time);
		}
		if(status == ContentStatus.READY || status == ContentStatus.ERROR) {
			AdSpaceBinding[] waiting = bindings.ToArray();
			bindings.Clear();
			foreach(AdSpaceBinding binding in waiting) {
				binding.handler(this);
			}
		}
	}

	/// <summary>
	/// Makes this the none content: nothing to download, ready at once.
	/// </summary>
	internal void SetNone() {
		status = ContentStatus.READY;
	}
	#endregion

	internal enum ContentStatus {
		NONE,
		IDLE,
		LOADING,
		READY,
		ERROR
	}

	internal enum DownloadStatus {
		NONE,
		LOADING,
		DONE
	}

	internal enum ImageFormat {
		NONE,
		Unknown,
		JPG,
		PNG,
		GIF,
		IMAGE,
		IMAGE_TEXT,
		FRAMES,
		VIDEO_STREAM,
		VIDEO_STREAM_THUMB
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
