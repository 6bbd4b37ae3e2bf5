using System.Collections.Generic;

using UnityEngine;
using TalneVel;

#region Publics
#endregion

#region Internals
/// <summary>
/// These lists are static, so every caller in the process shares them.
/// </summary>
internal static class AdTracker {
	private static List<AdContent> contents = new List<AdContent>();
	private static List<uint> contentIds = new List<uint>();

	private static AdContent Find(string url) {
		foreach(AdContent content in contents) {
			if(content.Url == url) {
				return content;
			}
		}
		return null;
	}

	/// <summary>
	/// One content per url, downloaded once; every binding gets its handler once the content is
	/// ready or has failed.
	/// </summary>
	internal static void RequestContent(string url, AdSpaceCategory category, int width, int height, TextureFormat format, AdSpaceBinding binding, bool cacheable) {
		AdContent content = Find(url);
		if(content != null) {
			content.AddBinding(binding);
			return;
		}
		content = new AdContent(url, category, format, width, height, binding);
		contents.Add(content);
		content.Download(cacheable);
	}

	/// <summary>
	/// The none content of a space that got no ad: it is not downloaded and is ready at once.
	/// Returns its url.
	/// </summary>
	internal static string RequestContent(int categoryBits, int width, int height, TextureFormat format, AdSpaceBinding binding) {
		string url = StringTable.Get(-660583293) + categoryBits + "/" + width + "x" + height;
		AdContent content = Find(url);
		if(content != null) {
			content.AddBinding(binding);
		} else {
			content = new AdContent(url, AdSpaceCategory.AD_VISIBILITY, format, width, height, binding);
			content.SetNone();
			contents.Add(content);
		}
		return url;
	}

	internal static void Update() {
		foreach(AdContent content in contents.ToArray()) {
			content.Update(AdManager.TimeNow);
		}
	}

	/// <summary>
	/// Drops the space's hold on the content, and the content itself once nobody holds it.
	/// </summary>
	internal static void Release(AdContent content, AdSpace space) {
		if(content != null && content.Release(space)) {
			contents.Remove(content);
			content.Dispose();
		}
	}

	/// <summary>
	/// Contacts confirmed on all contents in memory.
	/// </summary>
	internal static float GetContactTotal() {
		float total = 0;
		foreach(AdContent content in contents) {
			total += content.GetTotalContactCount();
		}
		return total;
	}

	internal static float GetContentCount() {
		return contents.Count;
	}
}
#endregion
