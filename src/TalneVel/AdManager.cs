using TalneVel.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalneVel
{
    /**
     * <summary>
     * <para>
     * Manages the ad display and keeps track of loaded ads in order to prevent
     * them appearing frequently to the player.
     * </para>
     * </summary>
     */
    public static class AdManager
    {
        /**
         * <summary>
         * The position and size of the debugging window.
         * </summary>
         */
        internal static Rect DebugWindowRect = new Rect();

        /**
         * <summary>
         * Key to be checked additionally to <see cref="DebugScrollHold2"/>
         * while scrolling the debugging text.
         * </summary>
         */
        internal static KeyCode DebugScrollHoldKey1 = KeyCode.None;

        /**
         * <summary>
         * Another key to be checked additionally to <see cref="DebugScrollHold1"/>
         * while scrolling the debugging text.
         * </summary>
         */
        internal static KeyCode DebugScrollHoldKey2 = KeyCode.None;

        /**
         * <summary>
         * Key to be checked for scrolling the debugging text up.
         * </summary>
         */
        internal static KeyCode DebugScrollUpKey = KeyCode.PageUp;

        /**
         * <summary>
         * Key to be checked for scrolling the debugging text down.
         * </summary>
         */
        internal static KeyCode DebugScrollDownKey = KeyCode.PageDown;

        /**
         * <summary>
         * Key to be checked for toggeling the debugging text.
         * </summary>
         */
        internal static KeyCode ToggleDebugKey = KeyCode.KeypadPlus;

        /// <summary>
        /// Verbosity threshold passed to the logger; the default level 0 is the lowest of the four
        /// levels.
        /// </summary>
        private static VerboseMode verbose = VerboseMode.VERBOSE_LEVEL_0;

        /**
         * <summary>
         * Enables or disables the debugging mode.
         * </summary>
         */
        internal static bool DebugMode = false;

        /**
         * <summary>
         * Enables or disables the test mode.
         * </summary>
         */
        internal static bool TestMode = false;

        /**
         * <summary>
         * IP of an proxy server to be used for debugging.
         * </summary>
         */
        internal static string ProxyAddress = String.Empty;

        /**
         * <summary>
         * Port of an proxy server to be used for debugging.
         * </summary>
         */
        internal static int ProxyPortNumber = 0;

        /**
         * <summary>
         * The ID of the application.
         * </summary>
         */
        internal static int GameIdValue = -1;

        /**
         * <summary>
         * The security key of the application.
         * </summary>
         */
        internal static string GameKeyValue = String.Empty;

        /**
         * <summary>
         * Flag whether the SDK has already been initialized.
         * </summary>
         */
        internal static bool IsInitialized = false;

        /**
         * <summary>
         * Scroll position of the debugging text.
         * </summary>
         */
        internal static Vector2 DebugScrollPosition = new Vector2();

        /**
         * <summary>
         * Whether or not the debugging text does scrolling.
         * </summary>
         */
        internal static bool DebugScrollOverflow = false;

        /**
         * <summary>
         * The list of current ad space instances. Here we can keep track of them.
         * </summary>
         */
        internal static List<AdSpace> AdSpaces = new List<AdSpace>();

        /// <summary>
        /// Login id handed over during the login handshake; it is cleared to null whenever the
        /// login is reset.
        /// </summary>
        internal static string PendingLoginId = null;

        /// <summary>
        /// Login state machine. Its current state is null before any login, LoginAttempt while the
        /// request runs, a UserMatchingState while the user-matching addresses go out, and LoggedIn
        /// once that is done.
        /// </summary>
        internal static PageNavigator LoginMachine = new PageNavigator();
        /// <summary>
        /// Shared login request object. It is reused on every attempt, and its cool-off state
        /// survives restarts unless RetryLogin resets it.
        /// </summary>
        internal static LoginRequest LoginAttempt = new LoginRequest(StringTable.Get(-660583152));
        /// <summary>
        /// The logged-in state. IsLogin treats reaching it as a finished login, and
        /// ShouldStartLogin allows a new login from it.
        /// </summary>
        internal static LoggedInState LoggedIn = new LoggedInState(StringTable.Get(-660583114));

        internal static float ReservedDelay = 0;
        /// <summary>
        /// The seconds without user input. Compared against AdConfig.UserInactivityCap in
        /// AdSpace.CanShowContent; once it reaches the cap, no ad space may show content.
        /// </summary>
        internal static float UserInactivity = 0;

        /// <summary>
        /// Compared against AdConfig.AdContactHourMax. It is exposed read-only through
        /// AdContactCountHour.
        /// </summary>
        internal static int HourlyContactCount = 0;
        /// <summary>
        /// Compared against AdConfig.AdContactSessionMax. It is exposed read-only through
        /// AdContactCountSession.
        /// </summary>
        internal static int SessionContactCount = 0;

        internal static float DebugTimeOffset = 0f;
        /// <summary>
        /// Cached Time.time, refreshed at the start of every Update so that all queues and state
        /// machines see the same timestamp within a frame.
        /// </summary>
        internal static float TimeNow = 0f;

        /// <summary>
        /// Index into DebugView. ToggleDebugText cycles it modulo 3, so it must stay in step with
        /// the number of enum members.
        /// </summary>
        internal static DebugView CurrentDebugView = DebugView.AD_SPACE_PERFORMANCE;
        internal static Vector2 DebugViewPosition = new Vector2(10f, 100f);
        internal static GUISkin DebugSkin = null;
        internal static bool HasStarted = false;

        /// <summary>
        /// Ad content requests are flushed with a 1 second spacing. Tracking and lead queues use 0,
        /// so they send as soon as they are flushed.
        /// </summary>
        internal static SendQueue<AdContentResponse> AdContentQueue = new SendQueue<AdContentResponse>(1f);
        internal static SendQueue<TrackingResponse> TrackingQueue = new SendQueue<TrackingResponse>(0f);
        internal static SendQueue<LeadResponse> LeadQueue = new SendQueue<LeadResponse>(0f);

        /**
         * <summary>
         * Key to be held additionally while scrolling the debugging text.
         * </summary>
         */
        public static KeyCode DebugScrollHold1
        {
            get { return DebugScrollHoldKey1; }
            set { DebugScrollHoldKey1 = value; }
        }

        /**
         * <summary>
         * Another key to be held additionally while scrolling the debugging text.
         * </summary>
         */
        public static KeyCode DebugScrollHold2
        {
            get { return DebugScrollHoldKey2; }
            set { DebugScrollHoldKey2 = value; }
        }

        /**
         * <summary>
         * Key for scrolling the debugging text up.
         * </summary>
         */
        public static KeyCode DebugScrollUp
        {
            get { return DebugScrollUpKey; }
            set { DebugScrollUpKey = value; }
        }

        /**
         * <summary>
         * Key for scrolling the debugging text down.
         * </summary>
         */
        public static KeyCode DebugScrollDown
        {
            get { return DebugScrollDownKey; }
            set { DebugScrollDownKey = value; }
        }

        /**
         * <summary>
         * Key for toggeling the debugging text.
         * </summary>
         */
        public static KeyCode ToggleDebugView
        {
            get { return ToggleDebugKey; }
            set { ToggleDebugKey = value; }
        }

        /**
         * <summary>
         * Select whether the SDK prints debugging information in the editor
         * console. Higher debug level prints also the previous one's.
         * </summary>
         */
        public static VerboseMode Verbose
        {
            get { return verbose; }
            set { verbose = value; }
        }

        /**
         * <summary>
         * Enables or disables the debugging mode.
         * </summary>
         */
        public static bool Debugging
        {
            get { return DebugMode; }
            set { DebugMode = value; }
        }

        /**
         * <summary>
         * Enables or disables the test mode. In test mode, warnings against
         * exceeding display counts will be produced.
         * </summary>
         */
        public static bool Testing
        {
            get { return TestMode; }
            set { TestMode = value; }
        }

        /**
         * <summary>
         * Address of a proxy server which may be used during development.
         * </summary>
         * <example>
         * <para>
         * Default: Empty
         * </para>
         * </example>
         */
        public static string ProxyIp
        {
            get { return ProxyAddress; }
            set { ProxyAddress = value; }
        }

        /**
         * <summary>
         * Port of a proxy server which may be used during development.
         * </summary>
         * <example>
         * <para>
         * Default: 0
         * </para>
         * </example>
         */
        public static int ProxyPort
        {
            get { return ProxyPortNumber; }
            set { ProxyPortNumber = value; }
        }


        /*
         * <summary>
         * How many times an ad space was clicked, downloaded or had impressions
         * in this session.
         * </summary>
         */
        public static int AdContactCountSession { get { return SessionContactCount; } }

        /*
         * <summary>
         * How many times an ad space was clicked, downloaded or had impressions
         * over the last hour.
         * </summary>
         */
        public static int AdContactCountHour { get { return HourlyContactCount; } }

        internal static float GetDebugTimeOffset() { return DebugTimeOffset; }
        internal static void SetDebugTimeOffset(float to) { DebugTimeOffset = to; }

        /**
         * <summary>Sets up the AdManager with its keys, game data and debugging settings.
         * Game data, test mode and proxy are only taken over on the first call.</summary>
         * <param name="debugScrollKey1">Key to be held while scrolling the debugging text</param>
         * <param name="debugScrollKey2">Another key to be held while scrolling the debugging text</param>
         * <param name="debugScrollUp">Key for scrolling the debugging text up</param>
         * <param name="debugScrollDown">Key for scrolling the debugging text down</param>
         * <param name="toggleDebugView">Key for toggeling the debugging text</param>
         * <param name="verbose">The verbosity level</param>
         * <param name="gameId">Your game id</param>
         * <param name="gameKey">Your game key</param>
         * <param name="debugging">Wheter or not do you want the manager to be on debug mode?</param>
         * <param name="testing">Wheter or not do you want the manager to be on test mode? 
         * In test mode, warnings against exceeding display counts will be produced.</param>
         * <param name="proxyIp">Address of a proxy server which may be used during development.</param>
         * <param name="proxyPort">Port of a proxy server which may be used during development.</param>
         * <param name="debugViewInitPos">Initial position of the debugging window</param>
         * <param name="debugSkin">Skin of the debugging window</param>
         * <returns>True on the first call, false otherwise</returns>
         */
        public static bool CreateInstance(
            KeyCode debugScrollKey1, 
            KeyCode debugScrollKey2, 
            KeyCode debugScrollUp, 
            KeyCode debugScrollDown, 
            KeyCode toggleDebugView, 
            VerboseMode verbose, 
            int gameId, 
            string gameKey, 
            bool debugging, 
            bool testing, 
            string proxyIp, 
            int proxyPort, 
            Vector2 debugViewInitPos, 
            GUISkin debugSkin
        )
        {
            // Keys, verbosity, debug mode, skin and window position are overwritten on every call,
            // so a later call can retune debugging without reinitializing.
            AdManager.DebugScrollHoldKey1 = debugScrollKey1;
            AdManager.DebugScrollHoldKey2 = debugScrollKey2;
            AdManager.DebugScrollUpKey = debugScrollUp;
            AdManager.DebugScrollDownKey = debugScrollDown;
            AdManager.ToggleDebugKey = toggleDebugView;
            AdManager.verbose = verbose;

            AdManager.DebugMode = debugging;
            AdManager.DebugSkin = debugSkin;
            AdManager.DebugViewPosition = debugViewInitPos;

            // Game id, key, test mode and proxy are taken only once. Later calls leave them
            // untouched and return false.
            if (!AdManager.IsInitialized)
            {
                AdManager.IsInitialized = true;

                AdManager.GameIdValue = gameId;
                AdManager.GameKeyValue = gameKey;
                AdManager.TestMode = testing;
                AdManager.ProxyAddress = proxyIp;
                AdManager.ProxyPortNumber = proxyPort;

                /* Register a kind of type converter for the LitJson library, so that
                 * if a double in JSON is being assigned to a float value in code,
                 * it won't complain about the missing data type.
                 * JSON does not distinguish between float and double! */

                LitJson.JsonMapper.RegisterImporter<double, float>(Utility.importer);

                // Runs only on first initialization, so the login address is set once per process.
                AdConfig.ResetLoginUrl();

                return true;
            }
            else { return false; }
        }

        internal static string GetPendingLoginId() { return PendingLoginId; }
        internal static void SetPendingLoginId(string to) { PendingLoginId = to; }

        /**
         * <summary>Returns if or not the instance of AdManager is created and valid</summary>
         */
        public static bool IsValid()
        {
            return AdManager.IsInitialized;
        }

        /**
         * <summary>Returns a bool value saying if the login process is done</summary>
         */
        public static bool IsLogin()
        {
            // The login counts as done when the machine has reached LoggedIn, not while a
            // UserMatchingState is current.
            return AdManager.LoginMachine.GetCurrent() == AdManager.LoggedIn;
        }

        /**
         * <summary>MonoBehaviour Awake function which assigns the debug window if needed</summary>
         */
        public static void Awake()
        {
            if (AdManager.IsInitialized)
            {
                // The window height leaves 200 px of screen margin. debugViewFunction uses the
                // same Screen.height - 200 limit to decide whether to scroll.
                AdManager.DebugWindowRect = new Rect(DebugViewPosition.x, DebugViewPosition.y, 300f, Screen.height - 200);
            }
        }

        /**
         * <summary>Starts the login process once.</summary>
         */
        public static void Start()
        {
            // Guards against starting a second login. Restart clears the flag to force a new
            // attempt.
            if (!AdManager.HasStarted)
            {
                AdManager.HasStarted = true;
                BeginLogin();
            }
        }

        /**
         * <summary>Starts the initialization of the AdManger if all is correct and valid</summary>
         */
        internal static void BeginLogin()
        {
            // Does nothing before CreateInstance, or while a login is running or already pending.
            if (AdManager.IsInitialized && ShouldStartLogin())
            {
                // Clears the previous state first, so that SetPending below starts from an empty
                // machine.
                ResetLogin();

                // In the web player, the platform helper must be attached to a behaviour before
                // the login request can run.
                if (UnityEngine.Application.isWebPlayer)
                {
                    WebHelper wh = PlatformHelper.GetInstance() as WebHelper;
                    wh.AttachBehaviour();
                }

                AdManager.LoginMachine.SetPending(AdManager.LoginAttempt);

                // All ad spaces drop back to WAITING, so they reinitialize against the new login.
                foreach (AdSpace inspace in AdManager.AdSpaces)
                {
                    inspace.SetPhase(AdSpace.SpacePhase.WAITING);
                }
            }
        }

        /**
         * <summary>Clears the pending login id and the login state machine</summary>
         */
        internal static void ResetLogin()
        {
            AdManager.PendingLoginId = null;
            AdManager.LoginMachine.Clear();
        }

        /**
         * <summary>Restart the initalization precess of AdManager even if all is well and worked before</summary>
         */
        public static void Restart()
        {
            AdManager.HasStarted = false;
            AdManager.Start();
        }

        /**
         * <summary>Returns whether the login request is currently cooling off</summary>
         */
        public static bool IsLoginCoolOff()
        {
            // Delegates to the shared login request, using the current frame time.
            return AdManager.LoginAttempt.IsCoolingOff(AdManager.TimeNow);
        }

        /**
         * <summary>Resets the login and authentication pross of AdManager so it can start off again</summary>
         */
        internal static void RetryLogin()
        {
            // Resets the login request before restarting, so a new attempt is not blocked by the
            // previous result.
            AdManager.LoginAttempt.Reset();
            AdManager.Restart();
        }

        /**
         * <summary>Checks whether the login process may be started</summary>
         */
        internal static bool ShouldStartLogin()
        {
            AdSpaceStatus current = AdManager.LoginMachine.GetCurrent();
            AdSpaceStatus toReach = AdManager.LoginMachine.GetPending();

            // A login may start only from the idle state (null) or from LoggedIn, and only if an
            // attempt is not already queued.
            if (current == null || current == AdManager.LoggedIn)
            {
                if (toReach != AdManager.LoginAttempt)
                {
                    return true;
                }
            }

            return false;
        }

        
        /**
         * <summary>
         * Updates the send queues, the login process and the debugging view toggle.
         * </summary>
         */
        public static void Update()
        {
            AdManager.TimeNow = UnityEngine.Time.time;

            // Tracking is flushed before content requests and leads. All flush before the state
            // machines advance, so requests queued this frame go out on the next Update.
            AdManager.TrackingQueue.Flush(AdManager.TimeNow);
            AdManager.AdContentQueue.Flush(AdManager.TimeNow);
            AdManager.LeadQueue.Flush(AdManager.TimeNow);

            Logger.Flush();
            AdTracker.Update();
            AdScheduler.UpdateSessions(AdManager.TimeNow);
            // The machine must advance before its current state is read below, otherwise a pending
            // transition would be seen one frame late.
            AdManager.LoginMachine.Advance(AdManager.TimeNow);

            AdSpaceStatus loginCurrent = AdManager.LoginMachine.GetCurrent();
            if (loginCurrent == AdManager.LoginAttempt)
            {
                LoginRequest.LoginResult res = AdManager.LoginAttempt.GetResult();
                if (res == LoginRequest.LoginResult.SUCCESS)
                {
                    // User-matching addresses from the login lead to the user-matching state. With
                    // none, the machine goes straight to LoggedIn.
                    if (AdManager.LoginAttempt.GetUserMatching().Length > 0)
                    {
                        AdManager.LoginMachine.SetPending(new UserMatchingState(AdManager.LoginAttempt.GetUserMatching()));
                    }
                    else
                    {
                        AdManager.LoginMachine.SetPending(AdManager.LoggedIn);
                    }

                }
                else if (res == LoginRequest.LoginResult.ERROR)
                {
                    // On error the machine is emptied, which lets ShouldStartLogin allow a later
                    // attempt.
                    AdManager.LoginMachine.Clear();
                }
            }
            else if (loginCurrent is UserMatchingState && ((UserMatchingState)loginCurrent).IsDone())
            {
                AdManager.LoginMachine.SetPending(AdManager.LoggedIn);
            }


            if (AdManager.IsInitialized && AdManager.DebugMode && Input.GetKeyDown(AdManager.ToggleDebugKey))
            {
                AdManager.ToggleDebugText();
            }
        }

        /**
         * <summary>Does the drawing and debugging function of the AdManager if valid instance and debugging are true</summary>
         */
        public static void OnGUI()
        {
            if (AdManager.IsInitialized && AdManager.DebugMode)
            {
                if (AdManager.DebugScrollOverflow)
                {
                    // A hold key set to KeyCode.None counts as always held. With both hold keys at
                    // None, the up and down keys scroll alone.
                    bool keyHold1Prepared = AdManager.DebugScrollHoldKey1 != KeyCode.None && Input.GetKey(AdManager.DebugScrollHoldKey1) || AdManager.DebugScrollHoldKey1 == KeyCode.None;
                    bool keyHold2Prepared = AdManager.DebugScrollHoldKey2 != KeyCode.None && Input.GetKey(AdManager.DebugScrollHoldKey2) || AdManager.DebugScrollHoldKey2 == KeyCode.None;

                    if (keyHold1Prepared)
                    {
                        if (keyHold2Prepared)
                        {
                            // Each frame with a key held moves the view 5 px. OnGUI can run
                            // several times per frame, so the real speed depends on the number of
                            // GUI events.
                            if (Input.GetKey(AdManager.DebugScrollUpKey))
                            {
                                AdManager.DebugScrollPosition.y -= 5;
                            }

                            if (Input.GetKey(AdManager.DebugScrollDownKey))
                            {
                                AdManager.DebugScrollPosition.y += 5;
                            }
                        }
                    }
                }

                string debugTitle = (CurrentDebugView == DebugView.AD_CONTENT_PERFORMANCE
                    ? StringTable.Get(-660583093)
                    : CurrentDebugView == DebugView.AD_SPACE_PERFORMANCE
                    ? StringTable.Get(-660583057)
                    : CurrentDebugView == DebugView.GLOBAL_ADVERTISING_PERFORMANCE
                    ? StringTable.Get(-660582779)
                    : string.Empty);

                // The previous skin is restored after the window is drawn, so the custom debug
                // skin does not leak into other GUI code.
                GUISkin tempSkin = GUI.skin;
                GUI.skin = DebugSkin != null ? DebugSkin : GUI.skin;
                // The window id comes from a fixed string hash. It must stay stable across frames
                // so that dragging keeps its position.
                AdManager.DebugWindowRect = GUI.Window(StringTable.Get(-660582737).GetHashCode(), AdManager.DebugWindowRect, AdManager.debugViewFunction, debugTitle);
                GUI.skin = tempSkin;
            }
        }

        private static void debugViewFunction(int windowID)
        {
            string temp = GetDebugString();
            string[] lines = temp.Split('\n');

            GUIStyle debugStyle = GUI.skin.GetStyle(StringTable.Get(-660582715));
            // Content height is line height × line count + 10. For example, 14 px × 20 lines + 10
            // = 290.
            int abundantHeight = ((int)debugStyle.lineHeight) * lines.Length + 10;

            // define offset of the Label which is relative in the scrollview, so it starts a side of the scroll bar
            debugStyle.contentOffset = new Vector2(20, 10);

            int wideView = 280;
            // When the content fits within Screen.height - 200, the viewport matches the content
            // height and no scroll bar is shown. Otherwise the viewport is clamped and a vertical
            // bar is forced.
            if (abundantHeight < Screen.height - 200)
            {
                DebugScrollOverflow = false;

                // add a ScrollView for displaying debugging text instead of Label so we can scroll to see all the text
                DebugScrollPosition = GUI.BeginScrollView(new Rect(0, 0, 300, abundantHeight), DebugScrollPosition, new Rect(10, 0, wideView, abundantHeight), false, false);
            }
            else
            {
                DebugScrollOverflow = true;

                // add a ScrollView for displaying debugging text instead of Label so we can scroll to see all the text
                DebugScrollPosition = GUI.BeginScrollView(new Rect(0, 0, 300, Screen.height - 200), DebugScrollPosition, new Rect(10, 0, wideView, abundantHeight), false, true);
            }

            GUI.Label(new Rect(0, 20, 300, abundantHeight), temp, debugStyle);

            // The whole screen rectangle is made draggable, so the window can be dragged from
            // anywhere inside it.
            GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));

            GUI.EndScrollView();
        }

        /**
         * <summary>Returns a debug string depending on the debug view the user is on</summary>
         */
        public static string GetDebugString()
        {
            if (CurrentDebugView == DebugView.AD_SPACE_PERFORMANCE)
            {
                return GetAdSpacePerformanceText();
            }
            else if (CurrentDebugView == DebugView.AD_CONTENT_PERFORMANCE)
            {
                return GetAdContentPerformanceText();
            }
            else if (CurrentDebugView == DebugView.GLOBAL_ADVERTISING_PERFORMANCE)
            {
                return GetGlobalPerformanceText();
            }

            return string.Empty;
        }

        /**
         * <summary>Tells the debugging window to swith its state, 
         * so the information it should display changes</summary>
         */
        public static void ToggleDebugText()
        {
            // Steps to the next view: 0 → 1 → 2 → 0.
            int currentView = (int)AdManager.CurrentDebugView;
            currentView++;
            currentView %= 3;
            AdManager.CurrentDebugView = (DebugView)currentView;
        }

        /// <summary>
        /// Builds up a global performance string (GLOBAL_ADVERTISING_PERFORMANCE)
        /// </summary>
        internal static string GetGlobalPerformanceText()
        {
            string debug = string.Empty;
            debug += StringTable.Get(-660582711) + HourlyContactCount + StringTable.Get(-660583336);
            debug += StringTable.Get(-660582679) + SessionContactCount + StringTable.Get(-660583336);
            debug += StringTable.Get(-660582890) + AdTracker.GetContactTotal() + StringTable.Get(-660583336);
            debug += StringTable.Get(-660582859) + AdTracker.GetContentCount() + StringTable.Get(-660583336);
            // The ratio is rounded to 2 decimals.
            debug += StringTable.Get(-660582835) + Math.Round((double)(AdTracker.GetContactTotal() / AdTracker.GetContentCount()), 2) + StringTable.Get(-660582801);
            return debug;
        }

        /// <summary>
        /// Builds up a AdSpace performance string(AD_SPACE_PERFORMANCE)
        /// </summary>
        internal static string GetAdSpacePerformanceText()
        {
            string debug = string.Empty;
            foreach (AdSpace adSpace in AdManager.AdSpaces)
            {
                // Only ad spaces that are both debug-enabled and currently visible contribute a
                // line.
                if (adSpace.Debugging && adSpace.IsVisible())
                {
                    string performanceText = adSpace.GetPerformanceText();
                    if (performanceText != string.Empty)
                    {
                        debug += performanceText + StringTable.Get(-660582801);
                    }
                }
            }
            return debug;
        }

        /// <summary>
        /// Builds up a AdContent performance string (AD_CONTENT_PERFORMANCE)
        /// </summary>
        internal static string GetAdContentPerformanceText()
        {
            string debug = string.Empty;
            List<AdContent> usedContents = new List<AdContent>();
            foreach (AdSpace adSpace in AdManager.AdSpaces)
            {
                // Several spaces may share one content object. usedContents makes sure each
                // content is listed once.
                if (adSpace.Debugging && adSpace.IsVisible() && !usedContents.Contains(adSpace.CurrentContent) && adSpace.CurrentContent != null)
                {
                    string performanceText = adSpace.CurrentContent.GetPerformanceText();
                    if (performanceText != string.Empty)
                    {
                        debug += performanceText + StringTable.Get(-660582801);
                    }

                    usedContents.Add(adSpace.CurrentContent);
                }
            }
            return debug;
        }

        /**
         * <summary>Adds an AdSpace to AdManager static list of AdSpaces used in the current game build.
         * Logs a warning in case of duplicate ad spaces names.</summary>
         * <param name="adSpace">The AdSpace object to add</param>
         */
        internal static void RegisterAdSpace(AdSpace adSpace)
        {
            // Search for duplicate ad spaces
            foreach (AdSpace a in AdManager.AdSpaces)
            {
                // A duplicate name only triggers a warning and the space is still added, so
                // GetAdSpace returns whichever space was registered first.
                if (a.GetSpaceName() == adSpace.GetSpaceName())
                {
                    Logger.LogWarning(StringTable.Get(-660582794) + a.GetSpaceName() + StringTable.Get(-660582494));
                }
            }

            // Add the new ad space
            if (!AdManager.AdSpaces.Contains(adSpace))
            {
                AdManager.AdSpaces.Add(adSpace);
            }
        }

        /**
         * <summary>Removes an AdSpace object from the list of AdSpaces used in the current game build.
         * </summary>
         * <param name="adSpace">The AdSpace object to remove</param>
         */
        internal static void UnregisterAdSpace(AdSpace adSpace)
        {
            // Removing an instance that is not in the list is a no-op.
            if (AdManager.AdSpaces.Contains(adSpace))
            {
                AdManager.AdSpaces.Remove(adSpace);
            }
        }

        /**
         * <summary>Removes an AdSpace object from the list of AdSpaces used in the current game build.
         * </summary>
         * <param name="index">The index of the AdSpace object to remove</param>
         */
        internal static void RemoveAdSpaceAt(int index)
        {
            // An out-of-range index is ignored rather than throwing.
            if (index >= 0 && index < AdManager.AdSpaces.Count)
            {
                AdManager.AdSpaces.RemoveAt(index);
            }
        }

        internal static void OverrideDebugTimeOffset(float value) { AdManager.DebugTimeOffset = value; }

        /**
         * <summary>Looks for and returns an <see cref="AdSpace"/> using 
         * the given string as a key.</summary>
         * 
         * <param name="name">The unique key in the list of AdSpaces</param>
         */
        public static AdSpace GetAdSpace(string name)
        {
            // Linear search by name; it returns the first match, or null when nothing matches.
            foreach (AdSpace a in AdManager.AdSpaces)
            {
                if (a.GetSpaceName() == name)
                {
                    return a;
                }
            }

            return null;
        }

        /**
         * <summary>Makes every AdSpace in the list of AdSpaces draw their debugging information</summary>
         */
        public static void DrawDebug()
        {
            if (Debugging)
            {
                foreach (AdSpace item in AdManager.AdSpaces)
                {
                    item.DrawDebugInfo();
                }
            }
        }

        /**
         * <summary>
         * The different verbosity levels.
         * </summary>
         */
        public enum VerboseMode
        {
            /// <summary>
            /// Higher levels also include the output of the lower ones.
            /// </summary>
            VERBOSE_LEVEL_0,

            VERBOSE_LEVEL_1,

            VERBOSE_LEVEL_2,

            VERBOSE_LEVEL_3
        }

        /**
         * <summary>The different debugging views which are available.</summary>
         */
        public enum DebugView
        {
            /**
             * <summary>
             * If selected, the debugging text will show the performance of
             * the visible ad spaces.
             * </summary>
             */
            AD_SPACE_PERFORMANCE,

            /**
             * <summary>
             * If selected, the debugging text will show the performance of
             * the ad contents in use.
             * </summary>
             */
            AD_CONTENT_PERFORMANCE,

            /**
             * <summary>
             * If selected, the debugging text will show global statistics
             * of all ad spaces.
             * </summary>
             */
            GLOBAL_ADVERTISING_PERFORMANCE
        }
    }
}
