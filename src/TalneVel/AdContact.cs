using System;


namespace TalneVel
{
	public class AdContact
	{
		// gets incremented with each instantiation. all ids are unique
		static private UInt32 sAdContactIdCounter = 0;

		internal AdContent content = null;

		internal AdContactData contactData = null;

		internal AdContact(AdContactData contactData, AdContent content)
		{
			this.content = content;
			this.contactData = contactData;
		}


		public class AdContactData
		{
			// holds all variables for a single contact

			// Constructor:
			public AdContactData(string adSpaceName, int adContactBits, int adExposures)
			{
				this.adSpaceName = adSpaceName;
				this.adContactBits = adContactBits;
				this.adExposures = adExposures;
				// Pre-increment, so no id is 0 until the counter wraps past UInt32.MaxValue.
				this.adContactId = ++AdContact.sAdContactIdCounter;
			}
			// Member vars for further processing by the asset
			public string adSpaceName = string.Empty;
			public int adContactBits = 0;
			public int adExposures = 0;
			public UInt32 adContactId = 0;
		};
	}
}
