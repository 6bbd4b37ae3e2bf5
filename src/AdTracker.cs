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
}
#endregion
