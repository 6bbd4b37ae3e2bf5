using System;

namespace TalneVel
{
	/// <summary>
	/// PossibleEnvironments for Tracking
	/// </summary>
	public enum AdEnvironment{
		UNSPECIFIED,
		AD_3D,
		AD_2D,
		MENU,
		SHOP,
		APPLICATION_START,
		APPLICATION_QUIT,
		LOADINGSCREEN,
		PRE_LEVEL,
		POST_LEVEL
	}
	
	/// <summary>
	/// PossibleAdSpace for Tracking
	/// </summary>
	[Flags]
	public enum AdSpaceCategory{
		UNDEFINED			= 0,
		OLD_IMPRESSIONS		= 1 << 0,
		OLD_CLICKS			= 1 << 1,
		/// <summary>
		/// OLD_ACTIONS equals OLD_IMPRESSIONS | OLD_CLICKS and is not a separate bit.
		/// </summary>
		OLD_ACTIONS			= 3,
		AD_VISIBILITY		= 1 << 2,
		AD_CLICKS			= 1 << 3,
		AD_ACTIONS			= 1 << 4,
		AD_LEADS			= 1 << 5,
		AD_IMPRESSIONS		= 1 << 6
	}
	
	/// <summary>
	/// Ad format for tracking.
	/// </summary>
	public enum AdFormat {
		FORMAT_UNKNOWN,
		BANNER_180x150,
		BANNER_300x250,
		BANNER_320x50,
		BANNER_320x160,
		/// <summary>
		/// The value 5 is skipped, so BANNER_160x600 is 7 and BANNER_728x90 is 8. The values must
		/// stay in line with AdFormatGame.
		/// </summary>
		BANNER_480x120 = 6,
		BANNER_160x600,
		BANNER_728x90
	}

	/// <summary>
	/// Ad formats used for displaying ads
	/// </summary>
	public enum AdFormatGame {
		FORMAT_UNKNOWN,
		BANNER_180x150,
		BANNER_300x250,
		BANNER_320x50,
		BANNER_320x160,
		BANNER_480x120 = 6,
		BANNER_160x600,
		BANNER_728x90
	}

	/// <summary>
	/// Ad formats used for displaying ads on non-mobile devices
	/// </summary>
	public enum AdFormatGUI {
		FORMAT_UNKNOWN,
		BANNER_180x150,
		BANNER_300x250,
		BANNER_320x50,
		/// <summary>
		/// This enum leaves out 320x160 and 480x120, but the shared names keep the same numeric
		/// values as AdFormat.
		/// </summary>
		BANNER_160x600 = 7,
		BANNER_728x90
	}
};
