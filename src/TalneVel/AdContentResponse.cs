/*
 * Plain fields of a content reply: addresses, error code and message, category and cacheable flag.
 */
namespace TalneVel
{
	internal class AdContentResponse
	{
		public string adSpaceName = string.Empty;
		public string url = string.Empty;
		public string takeoverUrl = string.Empty;
		public int errorCode = 0;
		public string errorMessage = string.Empty;
		public int adSpaceCategory = 0;
		public bool cacheable = false;
	}
}
