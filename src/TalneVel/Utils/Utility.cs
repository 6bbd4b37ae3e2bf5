/*
 * Static helpers shared across the SDK: text and byte conversions, power-of-two rounding, cache
 * paths, platform and version queries, user-input detection and byte-order handling. HasUserInput
 * alone keeps state, the last mouse position in _mousePosition, so each call compares against the
 * previous one. The platform checks defer to PlatformHelper's cached kind, and the version methods
 * read three AdConfig values.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Security.Cryptography;

using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using LitJson;
using System.Globalization;

namespace TalneVel.Utils
{
	public class Utility
	{
		/// <summary>
		/// A LitJson importer delegate that turns doubles into floats rounded to three decimals
		/// through RoundToFloat.
		/// </summary>
		public static ImporterFunc <double, float> importer = new ImporterFunc<double, float> (RoundToFloat);

		internal static byte[] GetAsciiBytes(string s)
		{
			ASCIIEncoding encoding = new ASCIIEncoding();
			return encoding.GetBytes(s);
		}

		internal static string GetAsciiString(byte[] buffer)
		{
			ASCIIEncoding encoding = new ASCIIEncoding();
			return encoding.GetString(buffer);
		}

		/// <summary>
		/// Rounds up to a power of two by smearing the highest set bit of value minus one into all
		/// lower bits, then adding one. Example: 100 becomes 99, then 127, then 128. An exact power
		/// such as 64 stays 64.
		/// </summary>
		internal static int NextPowerOfTwo(int value)
		{
			int higherValue = value;
			higherValue--;
			higherValue |= higherValue>>1;
			higherValue |= higherValue>>2;
			higherValue |= higherValue>>4;
			higherValue |= higherValue>>8;
			higherValue |= higherValue>>16;

			return higherValue += 1;
		}

		/// <summary>
		/// Picks whichever of the next power of two and its half is closer, with ties going up.
		/// Examples: 100 gives 128 (28 versus 36 away), 90 gives 64 (38 versus 26), and 96 gives
		/// 128.
		/// </summary>
		internal static int NearestPowerOfTwo(int value)
		{
			int higherValue = Utility.NextPowerOfTwo(value);
			int halfValue = higherValue / 2;

			if ((higherValue - value)  <= (value - halfValue)) 
			{
				return higherValue;
			}
			else 
			{
				return halfValue;
			}
		}

		/// <summary>
		/// iPhone players use the folder built by GetProjectRoot, other non-web platforms use the
		/// system temp folder, and web players get an empty string.
		/// </summary>
		internal static string GetCachePath() 
		{
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return GetProjectRoot();
			}
			
			if(!Application.isWebPlayer) 
			{
				return Path.GetTempPath();
			}
			
			return string.Empty;
		}

		internal static string GetProjectRoot() {
			// Drops the last five characters of dataPath, then everything from the last slash.
			// Example: a dataPath of /x/y/z/Data becomes /x/y, giving /x/y/CachedSDKData/.
			string androidStorageRoot = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
			androidStorageRoot = androidStorageRoot.Substring(0, androidStorageRoot.LastIndexOf('/'));
			return androidStorageRoot + "/CachedSDKData/";
		}

		public static bool IsMobile()
		{
			PlatformHelper.PlatformKind platform = PlatformHelper.GetPlatformKind ();
			return platform == PlatformHelper.PlatformKind.PLATFORM_DEFINE_ANDROID || platform == PlatformHelper.PlatformKind.PLATFORM_DEFINE_IPHONE;
		}
		
		public static int GetSdkVersionMajor()
		{
			return Convert.ToInt32(AdConfig.ConfigPathPrimary);
		}
	
		public static int GetSdkVersionMinor()
		{
			return Convert.ToInt32(AdConfig.ConfigPathSecondary);
		}
	
		public static int GetSdkVersionRevision()
		{
			return Convert.ToInt32(AdConfig.CachePath);
		}
		
		/// <summary>
		/// Joins with dots the same three AdConfig values that the getters above convert to int.
		/// </summary>
		public static string GetSdkVersion()
		{
			return AdConfig.ConfigPathPrimary + "." + AdConfig.ConfigPathSecondary + "." + AdConfig.CachePath;
		}

		public static WWW GetSdkVersionFromServer()
		{
			return new WWW(AdConfig.ServerUrl);
		}
		
		static Vector3 _mousePosition = new Vector3 ();

        internal static bool HasUserInput() {
			Vector3 accel = Vector3.zero;
			
			// Sums acceleration times deltaTime over the frame's accelerometer events; any nonzero
			// total counts as input.
			for( int i=0; i<Input.accelerationEventCount; i++ )
			{
				var evt = Input.GetAccelerationEvent( i );
				accel += evt.acceleration * evt.deltaTime;
			}
			
			bool accelerometerActivity = accel.magnitude != 0;
			
			bool touchActivity = Input.touchCount != 0;
			
			bool keyActivity = Input.anyKey || Input.anyKeyDown;
			
			// The first call compares against the zero vector. Every call stores the current
			// position for the next comparison.
			bool mousePositionDidChange = Input.mousePosition != _mousePosition;
			_mousePosition = Input.mousePosition;
			
			return accelerometerActivity || touchActivity || keyActivity || mousePositionDidChange;
		}

		internal static IPEndPoint GetEndPoint(string sendingUrl) {
			Uri destination = new Uri (sendingUrl);
			// Uses the first address DNS returns for the host, with the port taken from the URL.
			return new IPEndPoint(Dns.GetHostEntry(destination.Host).AddressList[0], destination.Port);
		}

		internal static string GetErrorMessage<T>(SendQueue<T>.SendingResponse webResponse) 
		{
			return string.Empty;
		}

        /// <summary>
        /// Reverses in place and returns the same array.
        /// </summary>
        internal static byte[] ReverseBytes(byte[] data) {
			byte tmp;
			int endIndex = data.Length-1;
			for(int i = 0; i < data.Length/2; i++) {
				tmp = data[i];
				data[i]=data[endIndex];
				data[endIndex]=tmp;
				endIndex--;
			}

			return data;
		}

		internal static byte[] GetBytesOrdered(ushort value, bool network) {
			// A network value of true yields big-endian bytes and false yields little-endian,
			// since a reversal happens exactly when host order differs from the wanted one.
			// Example: 0x1234 with network true on a little-endian host gives {0x12, 0x34}.
			if(BitConverter.IsLittleEndian == network) {
				return Utility.ReverseBytes(BitConverter.GetBytes(value));
			}
			else {
				return BitConverter.GetBytes(value);
			}
		}

		internal static byte[] GetBytesOrderedInt(Int32 value, bool network) {
			if(BitConverter.IsLittleEndian == network) {
				return Utility.ReverseBytes(BitConverter.GetBytes(value));
			}
			else {
				return BitConverter.GetBytes(value);
			}
		}

		internal static byte[] GetBytesOrderedLong(ulong value, bool network) {
			if(BitConverter.IsLittleEndian == network) {
				return Utility.ReverseBytes(BitConverter.GetBytes(value));
			}
			else {
				return BitConverter.GetBytes(value);
			}
		}

		/// <summary>
		/// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} gives 0AFF.
		/// </summary>
		public static string ByteArrayToHexString(byte[] array) 
		{
			StringBuilder sb = new StringBuilder (array.Length);
			foreach (byte b in array) 
			{
				sb.Append(b.ToString("X2"));
			}
			return sb.ToString ();
		}
		
		/// <summary>
		/// Reads the text two characters at a time. A pair that is not hex makes the whole result
		/// an empty array.
		/// </summary>
		public static byte[] HexStringToByteArray (string text) {
			byte[] bytes = new byte[text.Length/2];
			try 
			{
				for (int i = 0; i < text.Length; i+=2) 
				{
					bytes [i/2] = byte.Parse (string.Concat(text [i].ToString(), text [i+1].ToString()), NumberStyles.HexNumber);
				}
			}
			catch (FormatException) 
			{
				return new byte[]{};
			}
			return bytes;
		}

		/// <summary>
		/// Expects the 36-character hyphenated GUID form. Positions 8, 13, 18 and 23 are skipped as
		/// hyphens, and the 32 hex digits are read in text order into 16 bytes.
		/// </summary>
		internal static byte[] ParseGuidBytes( string uid ) {
			byte[] uuid = new byte[16];
			int index = 0;
			for (int i = 0; i < 36; i++) {
				switch(i){
				case 8:
				case 13:
				case 18:
				case 23:
					continue;
				}
				uuid[index++] = byte.Parse (string.Concat(uid [i].ToString(), uid [i+1].ToString()), NumberStyles.HexNumber);
				i++;
			}
			return uuid;
		}
		
		public enum Case {
			PascalCase,
			CamelCase
		}
		
		public static string ConvertCaseString (string phrase, Case cases, Char[] delimiters) 
		{
			string[] tmp_split = phrase.Split( delimiters );
			StringBuilder sb = new StringBuilder();
			
			// Camel mode lowercases each delimited word, uppercases its first letter and joins the
			// words without delimiters, so hello_world split on underscore gives HelloWorld.
			// Pascal mode returns the phrase unchanged.
			if(cases == Case.CamelCase) 
			{		
				foreach(string currentWord in tmp_split) 
				{
					string tmp_word = currentWord.ToLower();
					char[] letters = tmp_word.ToCharArray();		
					char firstChar = letters[0];
					letters[0] = firstChar.ToString().ToUpper()[0];
					sb.Append(new string(letters));
				}
			}
			
			if(cases == Case.PascalCase) 
			{
				return phrase;
			}
			return sb.ToString();
		}

		public static Vector2 GetDimensions(AdFormat format){
			switch(format){
			case AdFormat.BANNER_180x150:
				return new Vector2(180,150);
			case AdFormat.BANNER_300x250:
				return new Vector2(300,250);
			case AdFormat.BANNER_320x50:
				return new Vector2(320,50);
			case AdFormat.BANNER_320x160:
				return new Vector2(320,160);
			case AdFormat.BANNER_480x120:
				return new Vector2(480,120);
			case AdFormat.BANNER_160x600:
				return new Vector2(160,600);
			case AdFormat.BANNER_728x90:
				return new Vector2(728,90);
			// Unknown formats log a warning and return Vector2.zero, so callers get a zero size
			// rather than an exception.
			default:
				Logger.LogWarning("Unkown format: "+format+" Please report this issue.");
				return Vector2.zero;
			}
		}

		/// <summary>
		/// Rounds to three decimals, so 1.23456 becomes about 1.235.
		/// </summary>
		private static float RoundToFloat(double f) {
			return (float)Math.Round(Convert.ToSingle(f),3);
		}

		internal static class DescendingSorter<T> where T : IComparable {
			private static DescendingComparer comparer = new DescendingComparer();
			internal static void Sort(T[] values) {
				System.Array.Sort(values, comparer);
			}

			internal sealed class DescendingComparer : IComparer<T> {
				public DescendingComparer() {
				}

				/// <summary>
				/// Negating CompareTo reverses the order, so Array.Sort puts the largest first: {3,
				/// 1, 2} becomes {3, 2, 1}.
				/// </summary>
				public int Compare(T a, T b) {
					return -a.CompareTo(b);
				}
			}
		}
	}
}
