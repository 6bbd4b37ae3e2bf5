/*
 * Plain fields describing an ad space, grouped into one content request.
 */
namespace TalneVel
{
	internal class AdContentRequest
	{
		public string adSpaceName;
		public int adSpaceFormat;
		public int adSpaceCategory;
		public uint adSpaceGroup;
		public bool allowAlphaTexture;
		public int adSpaceEnvironment;
	}
}
