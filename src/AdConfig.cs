/*
 * Static settings shared by the ad client: request endpoints, retry limits, timing intervals and
 * exposure thresholds. The static constructor fills the four path fields. LoginUrl stays empty
 * until ResetLoginUrl assigns it. ApplyLoginResponse then overwrites the server-driven fields from
 * a login response, and other classes read them as plain static fields, so any value read before
 * that call is the default set here.
 */
using UnityEngine;
using TalneVel;

internal static class AdConfig
{
    internal static string LoginUrl = string.Empty;
    internal static string ServerUrl = "https://mobileapps.adcdn.example/AdClient/LoginService.ashx";
    /// <summary>
    /// AdSession.Tick keeps retrying only while its attempt count, which Start sets to 1, is below
    /// this value. With 3, a request is tried at most three times before it is marked failed.
    /// </summary>
    internal static readonly int MaxAttempts = 3;
    internal static readonly float LoginRetryDelay = 300.0f;
    internal static int SocketPolicyPort = 843;
    internal static bool TrackNoneContacts = false;
    internal static string TrackingUrl = string.Empty;
    internal static string PingUrl = string.Empty;
    internal static string ContentRequestUrl = string.Empty;
    internal static string LeadUrl = string.Empty;
    internal static string ClientErrorUrl = string.Empty;
    internal static float SessionPingInterval = 600.0f;
    internal static float TrackingInterval = 0.1f;
    internal static float CoolOffPeriod = 20.0f;
    internal static float ExposureThresholdMin = 0.5f;
    internal static float ExposureThresholdMax = 10.0f;
    internal static float MinAreaPercentage = 0.75f;
    internal static float MinScreenPercentage = 0.015f;
    internal static float AngleThreshold = 55.0f;
    internal static float UserInactivityCap = 3600.0f;
    /// <summary>
    /// Both caps are unsigned, so a server value copied in by ApplyLoginResponse can never be
    /// negative here.
    /// </summary>
    internal static uint AdContactSessionMax = 100;
    internal static uint AdContactHourMax = 25;
    internal static string ConfigPathPrimary;
    internal static string ConfigPathSecondary;
    internal static string CachePath;
    internal static string CacheFileName;

    /// <summary>
    /// A static constructor runs before the first access to any AdConfig member, so the four path
    /// fields hold these fixed endpoint strings from then on.
    /// </summary>
    static AdConfig()
    {
        ConfigPathPrimary = "https://sdkdev.adservice.example/NetDeliver/ClientLogging.ashx";
        ConfigPathSecondary = "https://sdkdev.adservice.example/NetDeliver/AdContractRequest.ashx";
        CachePath = "https://sdkdev.adservice.example/NetDeliver/ClientErrorLogging.ashx";
        CacheFileName = "https://sdkdev.adservice.example/NetDeliver/AdContractResponse.ashx";
    }

    internal static void ResetLoginUrl()
    {
        LoginUrl = "https://sdkdev.adservice.example/NetDeliver/LoginService.ashx";
    }

    /// <summary>
    /// Copies every server-driven setting at once, so all of them change together. MaxAttempts,
    /// LoginRetryDelay, ServerUrl and SocketPolicyPort are left as they were.
    /// </summary>
    internal static void ApplyLoginResponse( LoginResponseData loginResponse )
    {
        // Values are copied as they arrive, with no range checks, so a zero or negative interval
        // or threshold from the server is kept unchanged.
        TrackNoneContacts = loginResponse.trackNoneContacts; 
        PingUrl = loginResponse.pingUrl;
        ContentRequestUrl = loginResponse.contentRequestUrl;
        LeadUrl = loginResponse.leadUrl;
        TrackingUrl = loginResponse.trackingUrl;
        ClientErrorUrl = loginResponse.clientErrorUrl;
        SessionPingInterval = loginResponse.sessionPingInterval;
        TrackingInterval = loginResponse.trackingInterval;
        CoolOffPeriod = loginResponse.coolOffPeriod;
        ExposureThresholdMin = loginResponse.exposureThresholdMin;
        ExposureThresholdMax = loginResponse.exposureThresholdMax;
        MinAreaPercentage = loginResponse.minAreaPercentage;
        MinScreenPercentage = loginResponse.minScreenPercentage;
        AngleThreshold = loginResponse.angleThreshold;
        UserInactivityCap = loginResponse.userInactivityCap;
        AdContactSessionMax = loginResponse.adContactSessionMax;
        AdContactHourMax = loginResponse.adContactHourMax;
    }
}
