/*
 * Plain holder for a three-part major, minor and revision version.
 */
namespace TalneVel.Utils
{


	public class SdkVersion
	{
        public int major;
        public int minor;
        public int revision;
	}
}
