/*
 * Tracks one ad space while it is shown. Tick, at most once per AdConfig.TrackingInterval, starts,
 * updates, releases or times out the space's display. TryTrack sends visibility contacts on
 * AdManager.TrackingQueue, OpenLandingPage records a click contact and opens the landing url, and
 * RequestLead sends leads on AdManager.LeadQueue with a growing delay. Each contact send is kept
 * in queue under its send id with its attempt number, so OnTrackingResponse can match replies to
 * contacts, resend some and drop the rest. The space must be set before Tick, Detach or any send,
 * since they all use it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalneVel;
using TalneVel.Utils;
using ReportCode = ReportHelper.ReportCode;

#region Publics

#endregion

#region Internals

internal sealed partial class ClickState : AdSpaceStatus
{
    #region new
    internal ClickState (string name) :
    base(name)
    {
    }
    #endregion

    #region methods
    internal ContactPhase State ()
    {
        return state;
    }
    internal void State (ContactPhase value)
    {
        state = value;
    }

    internal float Progress ()
    {
        return progress;
    }
    internal void Progress (float value)
    {
        progress = value;
    }

    internal float LastProgress ()
    {
        return lastProgress;
    }
    internal void LastProgress (float value)
    {
        lastProgress = value;
    }

    internal AdSpace Space()
    {
        return space;
    }
    internal void Space (AdSpace value)
    {
        space = value;
    }

    internal BoolCallback LeadCallback ()
    {
        return leadCallback;
    }
    internal void LeadCallback (BoolCallback value)
    {
        leadCallback = value;
    }

    internal AdContactGeneratedCallback OnContact()
    {
        return onContact;
    }
    internal void OnContact(AdContactGeneratedCallback value)
    {
        onContact = value;
    }

    /// <summary>
    /// The first Tick only leaves NONE. Later Ticks act only when CanFire holds, and progress then
    /// moves to updateTime: with an interval of 0.5 and progress at 0.6, the next action comes on
    /// the first Tick at or after 1.1.
    /// </summary>
    internal override void Tick(float updateTime)
    {
        switch (State ())
        {
            case ContactPhase.NONE:
                State(ContactPhase.UPDATING);
                break;

            case ContactPhase.UPDATING:
                if (CanFire(updateTime))
                {
                    LastProgress(Progress());
                    Progress(updateTime);
                    // When the content can be shown, a space that isn't waiting gets its display
                    // start set and a waiting one gets UpdateRunning; when it can't be shown, a
                    // waiting space releases its content and any other checks its timeout.
                    if (space.CanShowContent(true))
                    {
                        if (!space.IsWaiting())
                        {
                            space.SetDisplayStart(progress);
                        }
                        else
                        {
                            space.UpdateRunning(progress);
                        }
                    }
                    else if (space.IsWaiting())
                    {
                        space.ReleaseContent(progress, true);
                    }
                    else
                    {
                        space.CheckTimeout(progress);
                    }
                }
                break;
        }
    }

    internal override void Attach(AdSpaceStatus state)
    {
        isAttached = true;
    }

    internal override void Detach(AdSpaceStatus state)
    {
        // Leaving releases the content at the last fire time and clears the timeout, so the next
        // Attach starts again from NONE.
        space.ReleaseContent(Progress(), true);
        space.ResetTimeout();
        State(ContactPhase.NONE);
        isAttached = false;
    }

    internal void TryTrack(bool release)
    {
        // Only visibility content on a banner space whose exposure time has reached
        // AdConfig.ExposureThresholdMax is tracked here.
        if (space.CurrentContent != null && space.CurrentContent.GetCategory() == AdSpaceCategory.AD_VISIBILITY)
        {
            bool visible = false;
            
            if (space.IsBanner() && space.CurrentContent != null)
            {
                visible = space.CurrentContent.IsVisible();
            }
            if (visible)
            {
                // Both the hourly and the session contact caps must still have room.
                if (AdManager.AdContactCountHour < AdConfig.AdContactHourMax && AdManager.AdContactCountSession < AdConfig.AdContactSessionMax)
                {
                    // The open exposure is counted first, so the contact carries it.
                    space.CurrentContent.UpdateContactStats();
                    space.ContactRef = space.CreateContact(space.CurrentContent.GetContactCount(), AdSpaceCategory.AD_VISIBILITY);
                    SendContact(space.ContactRef, 1);
                }
                // With release, the content is released even when the limits blocked the send.
                if (release)
                {
                    space.ReleaseContent(progress, false);
                }
            }
        }
    }

    internal void SendContact(AdContact request, int tryCount)
    {
        // The tracking queue returns a send id, and the contact is stored under it with tryCount,
        // so that replies can be matched and resent.
        ulong sendId = AdManager.TrackingQueue.Enqueue(request.contactData, AdConfig.TrackingUrl, new SendResponseCallback<TrackingResponse>(OnTrackingResponse));
        queue.Enqueue(sendId, request, tryCount);
    }

    #region SEND CONTACT

    private bool CheckResult(SendQueue<TrackingResponse>.SendingResponse result, ulong id)
    {
        bool failed = false;
        bool retry = false;

        // A batch-level error: the per-contact data is not read, and true is returned only for
        // NETWORK_OK.
        if ((ReportCode)result.errorCode != ReportCode.NETWORK_OK)
        {
            Logger.LogWarning("URL-Error " + space.GetSpaceName() + ": " + result.errorMessage + " (" + result.errorCode + ")");

            if (ReportHelper.IsCodeFour(result.errorCode))
            {
                AdManager.RetryLogin();

            }
            else if (ReportHelper.IsCodeEightOrTwelve(result.errorCode))
            {
                // Only the codes for which IsCodeEightOrTwelve holds resend the whole batch
                // through RetryAll.
                retry = true;

            }
            else if (ReportHelper.IsCodeElevenSixteenOrNineteen(result.errorCode))
            {
                // A campaign-limit error restarts the space only when
                // RestartOnCampaignLimitsReached is set; the other codes in these groups are only
                // logged.
                if ((ReportCode)result.errorCode == ReportCode.CAMPAIGN_LIMITS_REACHED && space.RestartOnCampaignLimitsReached)
                {
                    space.Restart(null);
                }

            }
            else if (ReportHelper.IsCodeThirteenSeventeenOrEighteen(result.errorCode))
            {

            }

            failed = true;
        }

        if (retry)
        {
            RetryAll(id);
        }

        return !failed;
    }

    /// <summary>
    /// Drains every entry for id. Entries with tryCount ≤ MaxAttempts are resent, and the rest are
    /// dropped. With 3, a contact can be sent up to 4 times.
    /// </summary>
    private void RetryAll(ulong id)
    {
        KeyedQueue.QueueItem item = null;
        // Dequeue returns null once no entry for id is left, which ends the loop; entries past
        // MaxAttempts are taken out and not sent again.
        while ((item = queue.Dequeue(id)) != null)
        {
            if (item.tryCount <= AdConfig.MaxAttempts)
            {
                AdContact contact = (AdContact)item.payload;
                SendContact(contact, item.tryCount + 1);
            }
        }
    }

    private KeyedQueue.QueueItem FindQueued(uint contactId, ulong id)
    {
        KeyedQueue.QueueItem item = null;
        // The count is read once, so each entry there at the start is dequeued at most once. A
        // non-matching entry is queued again under id with its tryCount, and the match comes back
        // already removed: with 3 entries and the match second, two dequeues are made.
        for (int i = queue.GetCount(id), j = 0; i > j; --i)
        {
            item = queue.Dequeue(id);
            AdContact contact = (AdContact)item.payload;
            if (contact.contactData.adContactId == contactId)
            {
                return item;
            }
            queue.Enqueue(id, contact, item.tryCount);
        }
        return null;
    }

    private void ProcessResponses(TrackingResponse[] responses, ulong id)
    {
        bool failed = false;
        bool retry = false;
        
        foreach (TrackingResponse response in responses)
        {
            KeyedQueue.QueueItem item = FindQueued(response.adContactId, id);
            AdContact contact = null;
            
            if (item != null)
            {
                contact = (AdContact)item.payload;
            }
            ReportCode code = (ReportCode)response.errorCode;
            // A NONE_CONTACT reply counts as success for a none content when
            // AdConfig.TrackNoneContacts is on.
            if (code == ReportCode.NONE_CONTACT && AdConfig.TrackNoneContacts && contact != null && contact.content.IsNoneContent())
            {
                code = ReportCode.NETWORK_OK;
            }
            if (code != ReportCode.NETWORK_OK)
            {
                Logger.LogWarning("URL-Error " + space.GetSpaceName() + ": " + response.errorMessage + " (" + response.errorCode + ")");
                failed = true;
                
                // Sent again with the next attempt number while tryCount ≤ MaxAttempts; retry then
                // keeps the callback back until a final reply for this contact.
                if (ReportHelper.IsCodeEightOrTwelve(response.errorCode) && item != null && item.tryCount <= AdConfig.MaxAttempts)
                {
                    SendContact(contact, item.tryCount + 1);
                    retry = true;
                }
                else if (ReportHelper.IsCodeFour(response.errorCode))
                {
                    AdManager.RetryLogin();

                }
                else if (ReportHelper.IsCodeElevenSixteenOrNineteen(response.errorCode))
                {
                    // Restarts on a campaign limit when that is allowed, or on a NONE_CONTACT
                    // while none contacts are not tracked.
                    if ((code == ReportCode.CAMPAIGN_LIMITS_REACHED && space.RestartOnCampaignLimitsReached) ||
                        (code == ReportCode.NONE_CONTACT && !AdConfig.TrackNoneContacts))
                    {
                        space.Restart(null);
                    }

                }
                else if (ReportHelper.IsCodeThirteenSeventeenOrEighteen(response.errorCode))
                {

                }

            }

            #region handle events
            else
            {
                // Counts only when the space has no content or its current content has the
                // AD_VISIBILITY bit; a reply without a queued contact still raises the space and
                // AdManager counts.
                if (space.GetContent() == null || (space.CurrentContent.GetCategory() & AdSpaceCategory.AD_VISIBILITY) == AdSpaceCategory.AD_VISIBILITY)
                {
                    if (contact != null && contact.content != null)
                    {
                        contact.content.CommitContact();
                    }
                    space.ContactTally++;
                    AdManager.HourlyContactCount++;
                    AdManager.SessionContactCount++;
                }
                AdManager.OverrideDebugTimeOffset(Progress());
            }
            #endregion
            
            // The callback hears each final result once, true on success; failed and retry are
            // then cleared, so every response is judged on its own.
            AdContactGeneratedCallback callback = OnContact();
            if (callback != null && !retry)
            {
                callback.Invoke(!failed);
            }
            failed = false;
            retry = false;
        }
    }

    private void OnTrackingResponse(SendQueue<TrackingResponse>.SendingResponse result, ulong id)
    {
        bool failed = false;

        // A null result drops every entry for id, and no callback runs.
        if (result == null)
        {
            queue.RemoveKey(id);
            return;
        }
        
        if(CheckResult(result, id))
        {
            // Only responses that name this space are processed; an OK batch with none for it
            // resends every entry for id.
            TrackingResponse[] responses = FilterResponses (result.data, space.GetSpaceName());

            if (responses.Length > 0)
            {
                ProcessResponses(responses, id);
            }
            else
            {
                Logger.LogWarning("URL-Error " + space.GetSpaceName() + ": No answer!");
                failed = true;
            }
        }
        if (failed)
        {
            RetryAll(id);
        }
    }

    internal bool CanFire (float updateTime)
    {
        // progress holds the last fire time and starts at 0, so the first fire needs updateTime ≥
        // TrackingInterval.
        return updateTime - progress >= AdConfig.TrackingInterval;
    }
    #endregion

    #region SEND LEAD
    /// <summary>
    /// Only the first lead response is used. The callback is cleared only after it runs, so
    /// RequestLead refuses new leads while it is still set. A lead that failed or got no answer
    /// calls it with false.
    /// </summary>
    private void OnLeadResponse (SendQueue<LeadResponse>.SendingResponse result, ulong id)
    {
        if (result != null && (ReportCode)result.errorCode == ReportCode.NETWORK_OK)
        {
            if (result.data.Length > 0)
            {
                LeadResponse lead = result.data[0];
                space.SetReadyFlag(lead.result);
                if (lead.result)
                {
                    space.ContactTally++;
                    AdManager.HourlyContactCount++;
                    AdManager.SessionContactCount++;
                }
                if (LeadCallback() != null)
                {
                    LeadCallback().Invoke(space.GetReadyFlag());
                    LeadCallback(null);
                }
            }

        }
        else if (result != null)
        {
            Logger.LogWarning("Lead-Error: " + result.errorMessage + " (" + result.errorCode + ")");
        }
        if (LeadCallback() != null)
        {
            LeadCallback().Invoke(false);
            LeadCallback(null);
        }
    }

    internal void RequestLead (BoolCallback action)
    {
        // One lead at a time: while a callback is waiting, a new request is only logged and its
        // action is never called.
        if (LeadCallback() != null)
        {
            Logger.LogInfo("Processing a lead!", AdManager.VerboseMode.VERBOSE_LEVEL_1);

        }
        else if (space.GetContent() == null || space.GetContent().GetCategory() != AdSpaceCategory.AD_ACTIONS)
        {
            Logger.LogInfo("No lead-asset given!", AdManager.VerboseMode.VERBOSE_LEVEL_1);
            if (action != null)
            {
                action.Invoke(false);
            }
        }
        else if (progress >= lastLeadTime + leadDelays[leadDelayIndex])
        {
            // Each lead must wait the next delay after the previous one, wrapping after the last:
            // leads from progress 0 can go at 0, then at 1, 3, 7 and so on, and after the
            // 64-second gap the delay is 0 again. A request that comes too early is dropped
            // without calling action.
            lastLeadTime = progress;
            leadDelayIndex = (leadDelayIndex + 1) % leadDelays.Length;
            LeadCallback(action);

            LeadRequest leadRequest = new LeadRequest();

            // The lead request carries only the space name.
            leadRequest.adSpaceName = space.GetSpaceName();
            AdManager.LeadQueue.Enqueue(leadRequest, AdConfig.LeadUrl, new SendResponseCallback<LeadResponse>(OnLeadResponse));
        }

    }
#endregion

#region SEND CLICK
    internal void OpenLandingPage ()
    {
        if (space.CanOpenLandingPage())
        {
            string url = space.GetLandingUrl();

            // A delayed space skips the contact bookkeeping and opens the url unchanged.
            if (!space.HasDelayed())
            {
                space.CurrentContent.UpdateContactStats();
                // Duration and count go on the url as query parameters: 12.3456 seconds and 2
                // exposures give ?cde=12.35&ctc=2.
                url += "?cde=" + System.Math.Round(space.CurrentContent.GetContactDuration(), 2);
                url += "&ctc=" + space.CurrentContent.GetContactCount();
                space.ContactRef = space.CreateContact(space.CurrentContent.GetContactCount(), AdSpaceCategory.AD_CLICKS);
                // Content with the AD_ACTIONS category is not counted as a click here.
                if (space.GetContent().GetCategory() != AdSpaceCategory.AD_ACTIONS)
                {
                    space.CurrentContent.CommitContact();
                    space.ContactTally++;
                    AdManager.HourlyContactCount++;
                    AdManager.SessionContactCount++;
                }

                // The content is released and the contact committed at the last fire time.
                space.ReleaseContent(progress, false);
                space.CommitContact(progress, false);

            }

            switch (Application.platform)
            {
                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                // Backslashes are escaped before quotes, so the backslashes added for quotes are
                // not doubled and the url stays inside one JavaScript string literal.
                string escaped = url == null ? null : url.Replace("\\", "\\\\").Replace("\"", "\\\"");
                Application.ExternalEval("document.location=\"" + escaped + "\";");
                break;

                default:
                Application.OpenURL(url);
                break;
            }
        }
    }
#endregion

//--------------------------------------------------------------------------------------------
    internal static TrackingResponse[] FilterResponses (TrackingResponse[] responses, string spaceName)
    {
        // Keeps every response for spaceName in order; a null array gives an empty one, so callers
        // can test Length.
        List<TrackingResponse> filtered = new List<TrackingResponse>();
        if (responses != null)
        {
            foreach (TrackingResponse response in responses)
            {
                if (spaceName == response.adSpaceName)
                {
                    filtered.Add(response);
                }
            }
        }
        return filtered.ToArray();
    }

    #endregion

    internal enum ContactPhase
    {
        NONE,
        UPDATING
    }

    #region variables
    /// <summary>
    /// Seconds a lead must wait after the previous one, doubling from 1 to 64; the 0 at the front
    /// lets the first lead go at once.
    /// </summary>
    private static float[] leadDelays = new float[] {
        0.0f, 1.0f, 2.0f, 4.0f, 8.0f, 16.0f, 32.0f, 64.0f
    };

    /// <summary>
    /// Entries keyed by tracking send id, each an AdContact with its attempt number.
    /// </summary>
    internal KeyedQueue queue = new KeyedQueue ();
    internal BoolCallback leadCallback = null;
    internal AdContactGeneratedCallback onContact = null;

    private ContactPhase state = ContactPhase.NONE;
    private float progress = 0;
    private float lastProgress = 0;
    private float lastLeadTime = 0;
    private int leadDelayIndex = 0;
    private AdSpace space = null;
    #endregion
}

#endregion
