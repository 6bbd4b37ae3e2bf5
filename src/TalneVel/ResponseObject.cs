/*
 * Plain data classes for lead, login, ping and tracking messages, holding only public fields with
 * default values and no logic; each field keeps its default until something assigns it.
 */
namespace TalneVel
{
    internal class LeadRequest
    {
        public string adSpaceName = string.Empty;

    }

    internal class LeadResponse
    {
        public bool result = false;

    }

    internal class LoginResponse
    {

        public string errorMessage = string.Empty;

        /// <summary>
        /// Defaults to -1, so an unset code can be told apart from zero.
        /// </summary>
        public int errorCode = -1;

        /// <summary>
        /// Null by default, unlike the empty-string message above.
        /// </summary>
        public string data = null;

        public string[] userMatching = null;

    }

    internal class LoginResponseData
    {
        public bool trackNoneContacts = false;

        public string trackingUrl = string.Empty;

        public string pingUrl = string.Empty;

        public string contentRequestUrl = string.Empty;

        public string leadUrl = string.Empty;

        public string clientErrorUrl = string.Empty;

        public float sessionPingInterval = 0f;

        public float trackingInterval = 0f;

        public float coolOffPeriod = 0f;

        public float exposureThresholdMin = 0f;

        public float exposureThresholdMax = 0f;

        public float minAreaPercentage = 0f;

        public float minScreenPercentage = 0f;

        public float angleThreshold = 0f;

        public float userInactivityCap = 0f;

        /// <summary>
        /// Unsigned, so these contact caps default to zero and can never be negative.
        /// </summary>
        public uint adContactSessionMax = 0;

        public uint adContactHourMax = 0;

        public string sessionID = string.Empty;
    }

    internal class PingResponse
    {

        public string errorMessage = string.Empty;

        public int errorCode = -1;

    }

    internal class TrackingResponse
    {
        public string adSpaceName = string.Empty;

        public string errorMessage = string.Empty;

        /// <summary>
        /// Defaults to 0, unlike the -1 used by the login and ping responses.
        /// </summary>
        public int errorCode = 0;

        public uint adContactId = 0;
    }
}
