using UnityEngine;
using TalneVel.Utils;

namespace TalneVel
{
	/// <summary>
	/// Ad space format extension methods such as determining
	/// if ad space is a banner is performed to validate
	/// ad server responses.
	/// </summary>
	public static class AdFormatExtensions
	{
		/// <summary>
		/// Determine if the given ad space format is a video format.
		/// </summary>
		/// <param name="format">The enum value.</param>
		/// <returns><c>true</c> if it is a video format, <c>false</c> otherwise.</returns>
		public static bool IsVideo(this AdFormat format)
		{ 
			// This version of AdFormat declares no video format.
			return false;
		}

		/// <summary>
		/// Determine if the given ad space format is any type of banner.
		/// </summary>
		/// <param name="format">The AdFormat enum check.</param>
		/// <returns><c>true</c> if is banner; otherwise, <c>false</c>.</returns>
		public static bool IsBanner(this AdFormat format)
		{
			// Depends on declaration order: banners must be declared from BANNER_180x150 to
			// BANNER_728x90.
			return (format >= AdFormat.BANNER_180x150) && (format <= AdFormat.BANNER_728x90);
		}

		/// <summary>
		/// Explicit method to query ad space formats dimensions.
		/// </summary>
		/// <param name="format">AdFormat enum value.</param>
		/// <returns>Dimensions of the given format.</returns>
		public static Vector2 GetDimensions(this AdFormat format)
		{
			return Utility.GetDimensions(format);
		}

		/// <summary>
		/// Detect if the ad space format is supported by the current platform
		/// without the need to conditionally checking directives.
		/// </summary>
		/// <returns><c>true</c> if it is valid for platform; otherwise, <c>false</c>.</returns>
		/// <param name="format">The enum value.</param>
		public static bool IsValidForPlatform(this AdFormat format)
		{
			// Checked at run time, so callers need no platform #if directives.
			return PlatformHelper.IsValidForPlatform(format);
		}
	}
}
