/*
 * Builds a client error report and posts it to AdConfig.ClientErrorUrl through an AdSession POST
 * that is started at once. It also offers tests that group raw integer codes. SendReport
 * serializes the code, title and details as JSON into one form field and puts
 * AdManager.PendingLoginId in a second.
 */
using System.Collections.Specialized;

using TalneVel;

sealed internal partial class ReportHelper
{
	/// <summary>
	/// The codes the SDK tells apart by name; the IsCode* tests below group the others.
	/// </summary>
	internal enum ReportCode
	{
		NETWORK_OK = 0,
		NO_AD_AVAILABLE = 1,
		CAMPAIGN_LIMITS_REACHED = 11,
		NONE_CONTACT = 19
	}

	internal struct ReportPayload
	{
		public int code;
		public string title;
		public string details;
	}

	internal static bool IsCodeFour(int code)
	{
		return code == 4;
	}

	internal static bool IsCodeEightOrTwelve(int code)
	{
		return code == 12 || code == 8;
	}

	internal static bool IsCodeElevenSixteenOrNineteen(int code)
	{
		// Overlaps the enum: 11 and 19 are CAMPAIGN_LIMITS_REACHED and NONE_CONTACT.
		return code == 11 || code == 19 || code == 16;
	}

	internal static bool IsCodeThirteenSeventeenOrEighteen(int code)
	{
		return code == 17 || code == 18 || code == 13;
	}

	internal static void SendReport(ReportCode code, string title, string details)
	{
		ReportPayload payload = new ReportPayload();
		payload.details = details;
		// The enum goes out as its integer value; for example, CAMPAIGN_LIMITS_REACHED is sent as
		// 11.
		payload.code = (int)code;
		payload.title = title;

		NameValueCollection form = new NameValueCollection();
		form[StringTable.Get(-660581876)] = LitJson.JsonMapper.ToJson(payload);
		form[StringTable.Get(-660584171)] = AdManager.PendingLoginId;
		
		AdSession.Create(AdConfig.ClientErrorUrl, AdSession.RequestMethod.POST, null, form, null).Start();
	}
}
