using System;
using TalneVel;
using UnityEngine;
using TalneVel.Utils;

namespace TalneVel
{
    /// <summary>
    /// Extension methods for AdSpaceCategory.
    /// </summary>
    public static class AdSpaceCategoryExtensions
    {
        public static bool IsClickable(this AdSpaceCategory category)
        {
            // Only the click and action categories count as clickable.
            return category == AdSpaceCategory.AD_CLICKS || category == AdSpaceCategory.AD_ACTIONS;
        }
    }

    public abstract partial class AdSpace
    {
        public abstract string GetPerformanceText();

        internal abstract void ApplyContent(AdContent content, AudioSource audioSource, bool immediate);

        internal abstract AdContentRequest CreateContentRequest();

        internal abstract void DrawDebugInfo();

        internal abstract void ReleaseResources();

        /**
         * <summary>
         * The debugging flag displays debugging information
         * on screen.
         * </summary>
         */
        internal bool DebugEnabled = true;

        /**
         * <summary>
         * The adFormat describes how the content should be scaled.
         * </summary>
         */
        internal AdFormat FormatSetting = AdFormat.FORMAT_UNKNOWN;

        /// <summary>
        /// Environment the ad space is declared for. It is set from the constructor and exposed
        /// through Environment.
        /// </summary>
        internal AdEnvironment EnvironmentSetting = AdEnvironment.UNSPECIFIED;

        /**
         * <summary>
         * Type of this instance.
         * </summary>
         */
        internal AdSpace.AdSpaceType SpaceKind = AdSpace.AdSpaceType.NONE;

        /**
         * <summary>
         * This flag decides whether the advertising space should be
         * initialized upon load.
         * </summary>
         */
        internal bool AutoInitEnabled = true;

        /**
         * <summary>
         * Flags whether this advertising space should allow transparency
         * on its image (i.e. use alpha values).
         * </summary>
         */
        internal bool AlphaTextureAllowed = false;

        /**
         * <summary>
         * Defines whether to remove the attached ad content from memory upon
         * deconstruction.
         * </summary>
         */
        internal bool RemoveContentOnDestroy = true;

        internal string PendingContentId = string.Empty;

        internal string LandingUrl = string.Empty;

        /**
         * <summary>
         * The GameObject the ad content should be displayed in.
         * </summary>
         */
        internal GameObject SpaceObject = null;

        /// <summary>
        /// Set while a contact is outstanding. CommitContact clears it, and ReleaseContent checks
        /// it to choose between committing the contact and counting an impression.
        /// </summary>
        internal AdContact ContactRef = null;

        /// <summary>
        /// Time at which the current display period began; 0 means no period is running. IsWaiting
        /// and UpdateRunning depend on it.
        /// </summary>
        internal float DisplayStart = 0f;
        /// <summary>
        /// Time of the last committed contact; 0 means none. CheckTimeout clears it after
        /// AdConfig.CoolOffPeriod.
        /// </summary>
        internal float ContactTimestamp = 0f;
        internal int ImpressionCount = 0;
        internal float AccumulatedTime = 0f;
        /// <summary>
        /// Display time accumulated in the current period. ReleaseContent compares it with
        /// AdConfig.ExposureThresholdMin before counting an impression.
        /// </summary>
        internal float DisplayTime = 0f;
        internal float FrameDelta = 0f;
        internal float ScreenPercentage = 0f;
        internal float VisibleArea = 0f;

        /**
         * <summary>
         * Whether the ad space is currently visible on screen.
         * </summary>
         */
        internal bool VisibleOnScreen = false;

        /**
         * <summary>
         * The ad content to use.
         * </summary>
         */
        internal AdContent CurrentContent = null;

        internal bool ProceedFlag = true;
        internal bool RestartFlag = true;
        internal bool ForcedFlag = false;

        /**
         * <summary>
         * State machine of the contact, request and click steps.
         * </summary>
         */
        internal PageNavigator Machine = new PageNavigator();
        internal ContactState ContactStep = new ContactState(StringTable.Get(-660584073));
        internal RequestState RequestStep = new RequestState(StringTable.Get(-660583786));
        internal ClickState ClickStep = new ClickState(StringTable.Get(-660583756));

        /**
         * <summary>
         * Current phase of the initialization.
         * </summary>
         */
        internal AdSpace.SpacePhase Phase = AdSpace.SpacePhase.WAITING;

        /// <summary>
        /// Starts one cool-off period in the past.
        /// </summary>
        internal float ReloadInterval = -AdConfig.CoolOffPeriod;

        /**
         * <summary>
         * A hook for the initialization callback method.
         * </summary>
         */
        internal InitDoneCallback InitCallback = null;

        internal float LastUpdateTime = 0f;

        /**
         * <summary>
         * How many times an ad space was clicked, downloaded or had impressions
         * in this session.
         * </summary>
         */
        internal int ContactTally = 0;

        /// <summary>
        /// Readiness flag with plain get and set accessors.
        /// </summary>
        internal bool ReadyFlag = false;

        /**
         * <summary>
         * The category bits of this ad space.
         * </summary>
         */
        internal int CategoryBits = 0;

        /**
         * <summary>
         * Identifies the ad group of this ad space.
         * </summary>
         */
        internal uint GroupKey = 0u;

        internal bool InitRequested = false;

        internal bool TrackingFlag = false;

        /**
         * <summary>
         * The name of this instance of AdSpace.
         * </summary>
         */
        internal string SpaceName = string.Empty;

        public AdSpace(string name, GameObject gameObject, bool clickable, bool debugging, uint groupId, bool initialize, AdFormat adSpaceFormat, bool allowAlphaTexture, bool restartOnCampaignLimitsReached, AdEnvironment adSpaceEnvironment)
        {
            try
            {
                SpaceName = name;
                SpaceObject = gameObject;
                // Category bit mask. A clickable space gets 28 (bits 4, 8 and 16); otherwise it
                // gets 4 (bit 4 alone).
                CategoryBits = clickable ? 28 : 4;
                DebugEnabled = debugging;
                GroupKey = groupId;
                AutoInitEnabled = initialize;
                FormatSetting = adSpaceFormat;
                AlphaTextureAllowed = allowAlphaTexture;
                RestartFlag = restartOnCampaignLimitsReached;
                EnvironmentSetting = adSpaceEnvironment;

                // The three steps are bound to this space before registration, so a registered
                // space always has its steps wired.
                ContactStep.Space(this);
                RequestStep.Space(this);
                ClickStep.Space(this);

                AdManager.RegisterAdSpace(this);
            }
            catch (Exception e)
            {
                // Registration may have happened before the failure, so the space is removed again
                // to keep a half-built instance out of the list.
                AdManager.UnregisterAdSpace(this);
                Logger.LogError(StringTable.Get(-660583735) + SpaceName + StringTable.Get(-660583697) + e.Message);
            }
        }

        internal static Material DebugMaterial = null;

        /**
         * <summary>
         * Prints debugging information in a graphical user interface.
         * </summary>
         */
        public bool Debugging
        {
            get { return DebugEnabled; }
            set { DebugEnabled = value; }
        }

        /**
         * <summary>
         * Reads out the groupId of this ad space.
         * </summary>
         */
        public uint GroupId
        {
            get { return GroupKey; }
            set { GroupKey = value; }
        }

        /**
         * <summary>
         * The category of this ad space instance.
         * </summary>
         */
        public int Category
        {
            get { return CategoryBits; }
            set { CategoryBits = value; }
        }

        /**
         * <summary>The ad format of this instance.</summary>
         */
        public AdFormat Format
        {
            get { return FormatSetting; }
            set { FormatSetting = value; }
        }

        public AdEnvironment Environment
        {
            get { return EnvironmentSetting; }
            set { EnvironmentSetting = value; }
        }

        public AdSpaceType Type
        {
            get { return SpaceKind; }
        }

        /**
         * <summary>
         * Decides whether to initialize the advertising space
         * automatically when it is being loaded.
         * </summary>
         */
        public bool AutoInit
        {
            get { return AutoInitEnabled; }
            set { AutoInitEnabled = value; }
        }

        /**
         * <summary>
         * Defines whether to allow transparency in general (and increase
         * memory usage).
         * </summary>
         */
        public bool AllowAlphaTexture
        {
            get { return AlphaTextureAllowed; }
            set { AlphaTextureAllowed = value; }
        }

        /**
         * <summary>
         * Defines whether to remove the attached ad content from memory upon
         * deconstruction.
         * </summary>
         */
        public bool RemoveAdContentOnDestroy
        {
            get { return RemoveContentOnDestroy; }
            set { RemoveContentOnDestroy = value; }
        }

        /**
         * <summary>
         * Provides a callback method which is invoked upon finishing to perform the initialization process.
         * </summary>
         */
        public InitDoneCallback InitDoneCallback
        {
            get { return InitCallback; }
            set { InitCallback = value; }
        }

        public int AdContactCounter
        {
            get { return ContactTally; }
        }

        internal void SetContactTally(int value)
        {
            ContactTally = value;
        }

        public AdContactGeneratedCallback AdContactCallback
        {
            get { return ClickStep.onContact; }
            set { ClickStep.onContact = value; }
        }

        public bool ProceedOnFinishDownload
        {
            get { return ProceedFlag; }
            set { ProceedFlag = value; }
        }

        internal bool GetReadyFlag()
        {
            return ReadyFlag;
        }

        internal void SetReadyFlag(bool value)
        {
            ReadyFlag = value;
        }

        /**
         * <summary>
         * Decides whether to restart after the campaign limits have been reached.
         * </summary>
         */
        public bool RestartOnCampaignLimitsReached
        {
            get { return RestartFlag; }
            set { RestartFlag = value; }
        }

        internal string GetSpaceName()
        {
            return SpaceName;
        }

        internal void SetSpaceName(string value)
        {
            SpaceName = value;
        }

        internal string GetContentId()
        {
            return PendingContentId;
        }

        internal void SetContentId(string value)
        {
            PendingContentId = value;
        }

        internal string GetLandingUrl()
        {
            return LandingUrl;
        }

        internal void SetLandingUrl(string value)
        {
            LandingUrl = value;
        }

        internal AdContent GetContent()
        {
            return CurrentContent;
        }

        internal void SetContent(AdContent value)
        {
            CurrentContent = value;
        }

        internal bool IsForced()
        {
            return ForcedFlag;
        }

        internal void SetForced(bool value)
        {
            ForcedFlag = value;
        }

        internal AdSpace.SpacePhase GetPhase()
        {
            return Phase;
        }

        internal void SetPhase(AdSpace.SpacePhase value)
        {
            Phase = value;
        }

        internal bool IsTracking()
        {
            return TrackingFlag;
        }

        internal void SetTrackingFlag(bool value)
        {
            TrackingFlag = value;
        }

        /**
         * <summary>
         * Checks whether the ad format is valid for the current platform.
         * </summary>
         */
        internal virtual void ValidateFormat()
        {
            if (DebugMaterial == null)
            {
                // Shared by all ad spaces and created once. HideAndDontSave keeps the material and
                // its shader out of the scene and out of scene unloads.
                DebugMaterial = new Material(StringTable.Get(-660583691));
                DebugMaterial.hideFlags = HideFlags.HideAndDontSave;
                DebugMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
            }

            // A format that is invalid on the platform unregisters the space but leaves it in
            // INIT, so ValidateFormat runs again on every update.
            if (!AdFormatExtensions.IsValidForPlatform(FormatSetting))
            {
                AdManager.UnregisterAdSpace(this);
                Logger.LogError(StringTable.Get(-660583482) + FormatSetting.ToString() + StringTable.Get(-660583464) + PlatformHelper.GetCachedPlatform().ToString() + StringTable.Get(-660582494));
            }
            else
            {
                SetPhase(AdSpace.SpacePhase.LOADED);
            }
        }

        /**
         * <summary>
         * Starts the contact, request and click steps of the instance.
         * </summary>
         */
        internal virtual void EnterRunning()
        {
            Logger.LogInfo(StringTable.Get(-660583665) + SpaceName, AdManager.VerboseMode.VERBOSE_LEVEL_3);
            // Clears any previous run, including content and timers, before the machine is started
            // from the contact step.
            StopRunning();
            SetPhase(AdSpace.SpacePhase.RUNNING);
            Machine.SetPending(ContactStep);
        }

        /**
         * <summary>
         * Releases the current ad content and resets the state machine.
         * </summary>
         */
        internal virtual void StopRunning()
        {
            // Any open display period is closed first, so an outstanding contact or impression is
            // recorded before the content is dropped.
            ReleaseContent(LastUpdateTime, true);
            ResetTimeout();

            PendingContentId = String.Empty;

            // The content is released through the tracker before the reference is nulled.
            if (RemoveContentOnDestroy)
            {
                AdTracker.Release(CurrentContent, this);
            }

            CurrentContent = null;

            SetPhase(AdSpace.SpacePhase.WAITING);

            Machine.Clear();
        }

        public void Initialize(InitDoneCallback initDoneCallback = null)
        {
            // A request is accepted only in WAITING. Calls in any other phase are ignored, and
            // their callback is not stored.
            if (GetPhase() == AdSpace.SpacePhase.WAITING)
            {
                InitRequested = true;

                this.InitDoneCallback = initDoneCallback;
            }
        }

        /**
         * <summary>
         * Restarts the entire initialization process.
         * </summary>
         */
        public void Restart(InitDoneCallback initDoneCallback = null)
        {
            // Forces WAITING so that Initialize below accepts the request.
            SetPhase(AdSpace.SpacePhase.WAITING);
            Initialize(initDoneCallback);
        }

        /**
         * <summary>
         * Calls the initialization callback method.
         * </summary>
         */
        internal void NotifyInitDone(bool success)
        {
            // The callback is copied first, so the one that is invoked is the one stored at the
            // time of the call. It is cleared before it runs, so one it stores itself stays.
            InitDoneCallback tmpDone = this.InitDoneCallback;
            if (tmpDone != null)
            {
                // Let's not keep this as a hook
                this.InitDoneCallback = null;
                tmpDone(success);
            }
        }

        /**
         * <summary>
         * Updates the state automaton.
         * </summary>
         */
        internal virtual void UpdateStateMachine(float time)
        {
            LastUpdateTime = time;

            AdSpace.SpacePhase now = GetPhase();

            if (now == AdSpace.SpacePhase.WAITING)
            {
                // AutoInit enters INIT on every WAITING pass. Without it, only an explicit
                // Initialize request leaves WAITING.
                if (AutoInitEnabled || InitRequested)
                {
                    InitRequested = false;
                    SetPhase(AdSpace.SpacePhase.INIT);
                }
            }
            else if (now == AdSpace.SpacePhase.INIT)
            {
                ValidateFormat();
            }
            else if (now == AdSpace.SpacePhase.LOADED)
            {
                EnterRunning();
            }
            else if (now == AdSpace.SpacePhase.RUNNING)
            {
                // The machine advances before the current step is read, so transitions apply in
                // the same frame.
                Machine.Advance(time);

                AdSpaceStatus current = Machine.GetCurrent();
                if (current == ContactStep)
                {
                    ContactState.ContactResult result = ContactStep.Phase();
                    // A space the server had no ad for moves on to the request step only when the
                    // space is forced.
                    if (result == ContactState.ContactResult.FINISHED || result == ContactState.ContactResult.ERROR_ON_SERVER && IsForced())
                    {
                        Machine.SetPending(RequestStep);
                    }
                }
                else if (current == RequestStep && RequestStep.State() == RequestState.RequestResult.READY)
                {
                    Machine.SetPending(ClickStep);
                }
            }
        }

        public virtual void OnDestroy()
        {
            float now = Time.time;

            // The steps are stopped in reverse order before being nulled. After this, the instance
            // must not be updated again.
            ClickStep.Progress(now);
            RequestStep.Progress(now);
            ContactStep.Progress(now);
            Machine.Clear();

            ClickStep = null;
            RequestStep = null;
            ContactStep = null;
            Machine = null;

            if (RemoveContentOnDestroy)
            {
                AdTracker.Release(CurrentContent, this);
            }

            AdManager.UnregisterAdSpace(this);

            // The content is detached from this space through both calls before the reference is
            // cleared.
            if (CurrentContent != null)
            {
                CurrentContent.CloseExposure(this);
                CurrentContent.RemoveSpace(this);
                CurrentContent = null;
            }
        }

        internal bool HasContactRef()
        {
            return ContactRef != null;
        }

        /**
         * <summary>
         * Returns true if a loaded ad content is attached.
         * </summary>
         */
        public bool HasAdContent()
        {
            // Content counts only once it is ready and is not the none content.
            return CurrentContent != null && CurrentContent.GetStatus() == AdContent.ContentStatus.READY && !CurrentContent.IsNoneContent();
        }

        internal void MarkVisible()
        {
            VisibleOnScreen = true;
        }

        internal void MarkHidden()
        {
            VisibleOnScreen = false;
        }

        internal void MarkVisibleIfTexture()
        {
            if (SpaceKind == AdSpace.AdSpaceType.GUITEXTURE)
            {
                VisibleOnScreen = true;
            }
        }

        internal void ClearVisible()
        {
            VisibleOnScreen = false;
        }

        internal virtual void OnPhaseLoaded()
        {
        }

        /**
         * <summary>
         * Tells, if the landing page of the advertising space can be opened,
         * i.e. it has ad content, is clickable, has a landing page and is visible.
         * </summary>
         * <see cref="OpenLandingPage"/>
         */
        public bool CanOpenLandingPage()
        {
            // All four conditions must hold. An empty LandingUrl alone blocks opening the page.
            return HasAdContent() && IsClickable() && LandingUrl != String.Empty && VisibleOnScreen;
        }

        /**
         * <summary>
         * Calls the landing page of an advertising space.
         * </summary>
         * <see cref="CanOpenLandingPage"/>
         */
        public void OpenLandingPage()
        {
            ClickStep.OpenLandingPage();
        }

        /**
         * <summary>
         * Creates a lead for the ad content of this space; the callback gets the server's result,
         * or false when the content takes no leads.
         * </summary>
         */
        public void CreateLead(LeadCreatedCallback leadCreatedCallback)
        {
            ClickStep.RequestLead(leadCreatedCallback == null ? null : new BoolCallback(leadCreatedCallback));
        }

        /**
         * <summary>
         * Test if or not is AD currently on screen visible status
         * </summary>
         */
        public bool IsVisible()
        {
            return VisibleOnScreen;
        }

        /**
         * <summary>
         * Tells, if the format of this advertising space is a video format.
         * </summary>
         */
        public bool IsVideo()
        {
            return AdFormatExtensions.IsVideo(FormatSetting);
        }

        /**
         * <summary>
         * Tells, if the format of this advertising space is a banner format.
         * </summary>
         */
        public bool IsBanner()
        {
            return AdFormatExtensions.IsBanner(FormatSetting);
        }

        /**
         * <summary>
         * Tells, if an advertising space is clickable.
         * </summary>
         */
        public bool IsClickable()
        {
            // Tests the content's category bits with AD_VISIBILITY masked out. A content whose only
            // bit is AD_VISIBILITY is not clickable, and a space without content is never clickable.
            return GetContent() != null && (GetContent().GetCategory() & ~AdSpaceCategory.AD_VISIBILITY) != 0;
        }

        /**
         * <summary>
         * Gets the maximum image size of the advertising space.
         * </summary>
         */
        public Vector2 GetFormatSize()
        {
            return AdFormatExtensions.GetDimensions(FormatSetting);
        }

        /**
         * <summary>
         * Tells whether the ad content may be shown, i.e. the contact limits
         * are not reached and the ad space is visible.
         * </summary>
         */
        internal virtual bool CanShowContent(bool wait)
        {
            // Global limits are checked before the content's own check. Reaching any cap, or not
            // being visible, blocks display for every space.
            if (AdManager.UserInactivity >= AdConfig.UserInactivityCap
                || AdManager.AdContactCountHour >= AdConfig.AdContactHourMax
                || AdManager.AdContactCountSession >= AdConfig.AdContactSessionMax
                || !VisibleOnScreen)
            {
                return false;
            }

            return CurrentContent == null || CurrentContent.CanContact(this);
        }

        internal virtual void CommitContact(float time, bool notifyContent)
        {
            ContactRef = null;
            ContactTimestamp = time;

            if (notifyContent && CurrentContent != null)
            {
                CurrentContent.CommitExposure(this, time);
            }
        }

        internal virtual void CheckTimeout(float time)
        {
            // A timestamp of 0 means no contact has been made. At or after CoolOffPeriod seconds
            // the contact state is cleared.
            if (ContactTimestamp > 0f
                && (time - ContactTimestamp) >= AdConfig.CoolOffPeriod)
            {
                ResetTimeout();
            }
        }

        internal virtual void ResetTimeout()
        {
            ContactTimestamp = 0f;

            if (CurrentContent != null)
            {
                CurrentContent.CloseExposure(this);
            }
        }

        internal void SetDisplayStart(float time)
        {
            DisplayStart = time;

            if (CurrentContent != null)
            {
                CurrentContent.OpenExposure(this);
            }
        }

        internal virtual void UpdateRunning(float time)
        {
            // The delta is elapsed time since DisplayStart minus the time already counted. For
            // example, DisplayStart 10, DisplayTime 2, time 13 gives 1.
            FrameDelta = time - DisplayStart - DisplayTime;
            DisplayTime += FrameDelta;
            AccumulatedTime += FrameDelta;

            if (CurrentContent != null)
            {
                CurrentContent.AddContactTime(FrameDelta);
            }

            ClickStep.TryTrack(true);
        }

        internal void ReleaseContent(float time, bool stopClick)
        {
            DisplayStart = 0f;

            if (stopClick)
            {
                ClickStep.TryTrack(false);
            }

            if (HasContactRef())
            {
                // A contact that is still pending is committed only if no earlier commit is in its
                // cool-off.
                if (!HasDelayed())
                {
                    CommitContact(time, true);
                }
            }
            else
            {
                // Without a contact, the period counts as an impression only when its display time
                // reached ExposureThresholdMin. The timer is reset either way.
                if (DisplayTime >= AdConfig.ExposureThresholdMin)
                {
                    ImpressionCount++;

                    if (CurrentContent != null)
                    {
                        CurrentContent.CountImpression();
                    }
                }

                DisplayTime = 0f;

                if (CurrentContent != null)
                {
                    CurrentContent.CloseExposure(this);
                }
            }
        }

        internal virtual bool IsWaiting()
        {
            return DisplayStart != 0f || CurrentContent != null && CurrentContent.IsReady;
        }

        internal virtual bool HasDelayed()
        {
            return ContactTimestamp != 0f;
        }

        /**
         * <summary>
         * Creates an ad contact for this ad space.
         * </summary>
         */
        internal AdContact CreateContact(int count, AdSpaceCategory category)
        {
            if (CurrentContent != null)
            {
                CurrentContent.ResetContactCount();
            }

            AdContact.AdContactData contactData = new AdContact.AdContactData(SpaceName, (int)category, count);
            AdContact ret = new AdContact(contactData, CurrentContent);

            // Creating a contact also counts an impression and restarts the display timer.
            DisplayTime = 0f;
            ImpressionCount++;

            return ret;
        }

        internal enum SpacePhase
        {
            WAITING,
            INIT,
            LOADED,
            RUNNING
        }

        public enum AdSpaceType {
            /// <summary>
            /// Don't care. Used as default value.
            /// </summary>
            NONE,

            /// <summary>
            /// Advertising created for a 3-dimensional game, called 'game material'
            /// </summary>
            GAME,

            /// <summary>
            /// Advertising created for a 2-dimensional game, called 'GUI'
            /// </summary>
            GUITEXTURE,

            TEXTURE2D
        }
    }
}
