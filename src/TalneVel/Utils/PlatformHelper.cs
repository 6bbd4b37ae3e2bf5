/*
 * Detects and caches the runtime platform and supplies device identifiers to the rest of the SDK.
 * The coarse PlatformKind and the raw RuntimePlatform are fixed for the process by the first
 * SetPlatform call, or by a lazy call through GetPlatformKind or GetCachedPlatform that uses
 * Application.platform. A single PlatformHelper instance is held statically and set through
 * SetPlatformHelper. Its virtual identity methods return empty or generic values here and can be
 * overridden by a subclass such as WebHelper.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace TalneVel.Utils
{
	public class PlatformHelper
	{
		internal enum PlatformKind {
			PLATFORM_DEFINE_NONE,
			PLATFORM_DEFINE_WEB,
			PLATFORM_DEFINE_WINDOWS,
			PLATFORM_DEFINE_OSX,
			PLATFORM_DEFINE_IPHONE,
			PLATFORM_DEFINE_ANDROID
		}

		private static RuntimePlatform unityPlatform;
		internal static PlatformHelper instance;
		
		/// <summary>
		/// NONE marks a platform not yet set. Every branch of SetPlatform replaces it, so after the
		/// first call any later SetPlatform call is ignored.
		/// </summary>
		private static PlatformKind _platform = PlatformKind.PLATFORM_DEFINE_NONE;
		
		public static void SetPlatformHelper(PlatformHelper platformHelper) {
			instance = platformHelper;
		}

		internal static PlatformHelper GetInstance() {
			return instance;
		}

		public static void SetPlatform(RuntimePlatform platform) 
		{
			if (_platform == PlatformKind.PLATFORM_DEFINE_NONE) 
			{
				unityPlatform = platform;
				switch (platform) 
				{
				case RuntimePlatform.OSXWebPlayer:
				case RuntimePlatform.WindowsWebPlayer:
					_platform = PlatformKind.PLATFORM_DEFINE_WEB;
					break;
				case RuntimePlatform.WindowsPlayer:
					_platform = PlatformKind.PLATFORM_DEFINE_WINDOWS;
					break;
				case RuntimePlatform.OSXPlayer:
					_platform = PlatformKind.PLATFORM_DEFINE_OSX;
					break;
				case RuntimePlatform.IPhonePlayer:
					_platform = PlatformKind.PLATFORM_DEFINE_IPHONE;
					break;
				case RuntimePlatform.Android:
					_platform = PlatformKind.PLATFORM_DEFINE_ANDROID;
					break;
				// Any RuntimePlatform value not listed above falls back to the web kind.
				default:
					_platform = PlatformKind.PLATFORM_DEFINE_WEB;
					break;
				}
			}
		}

		internal static PlatformKind GetPlatformKind() 
		{
			if (_platform != PlatformKind.PLATFORM_DEFINE_NONE) 
			{
				return _platform;
			}

			// Lazily fills the cache from Unity, then recurses once. The second call returns at
			// once because SetPlatform always leaves a value other than NONE.
			SetPlatform(Application.platform);

			return GetPlatformKind();
		}
		
		internal static RuntimePlatform GetCachedPlatform()
		{
			if (_platform != PlatformKind.PLATFORM_DEFINE_NONE) 
			{
				return unityPlatform;
			}
			
			SetPlatform(Application.platform);
			
			return GetCachedPlatform();
		}
		
		public static bool IsValidForPlatform(AdFormat format) {
			switch(format) {
			case AdFormat.BANNER_180x150:
			case AdFormat.BANNER_300x250:
			case AdFormat.BANNER_320x160:
			case AdFormat.BANNER_480x120:
			case AdFormat.BANNER_160x600:
			case AdFormat.BANNER_728x90:
				return true;
			// The 320x50 banner is accepted only when the cached kind is Android or iPhone.
			// FORMAT_UNKNOWN and any undeclared value return false.
			case AdFormat.BANNER_320x50:
				return Utility.IsMobile();
			default:
				return false;
			}
		}
		
		public virtual byte[] GetDeviceID(){
			return new byte[]{};
		}
		
		public virtual byte[] GetUnityIdentifier()
		{
			// Hyphens are stripped before hex decoding. If the identifier holds other non-hex
			// characters, HexStringToByteArray yields an empty array.
			string UnityID = SystemInfo.deviceUniqueIdentifier.Replace("-",string.Empty);	
			return Utility.HexStringToByteArray(UnityID);
		}

		public virtual byte[] GetMacAddress(){
			byte[] emptyArray = new byte[]{};
			NetworkInterface[] NetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			if (NetworkInterfaces.Length == 0) {
				return emptyArray;
			}
			
			NetworkInterface Ethernet = null;
			// Preference order: the first Wireless80211 interface whatever its status, then the
			// first Ethernet, GigabitEthernet or FastEthernetFx interface that is not Down, then
			// the first interface listed.
			foreach (NetworkInterface n in NetworkInterfaces) {
				if (n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				{
					Ethernet = n;
					break;
				}
			}
			if(Ethernet == null) {
				foreach(NetworkInterface n in NetworkInterfaces) {
					if (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || 
					    n.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet || 
					    n.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx)
					{
						if (n.OperationalStatus == OperationalStatus.Down){continue;}
						Ethernet = n;
						break;
					}
				}
			}
			if(Ethernet == null) {
				Ethernet = NetworkInterfaces[0];
			}
			if (Ethernet != null && Ethernet.GetPhysicalAddress() != null)
			{
				return Ethernet.GetPhysicalAddress().GetAddressBytes();
			}

			return emptyArray;
		}

		public virtual string GetNetworkOperator()
		{
			return string.Empty;
		}

		public virtual string GetUserAgent()
		{
			return string.Empty;
		}

		public virtual string GetPageAddress()
		{
			return string.Empty;
		}
	}
}
