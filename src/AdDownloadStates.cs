/*
 * States of an ad space's life, each an AdSpaceStatus that its driver enters with Attach, advances
 * with Tick(time) and leaves with Detach; the argument of Attach or Detach is the other state of
 * the change. LoginRequest posts a login that carries a Rijndael key and IV of its own, and
 * decrypts the reply's settings with them. LoggedInState counts user inactivity and pings the
 * session, and UserMatchingState sends a GET to each address it was given. ContactState asks the
 * content service which content a space should show, then hands category, cacheability and a no-ad
 * flag to the RequestState it leaves for. RequestState downloads that content through AdTracker
 * and applies it to the space.
 */
using System;
using UnityEngine;
using TalneVel;
using TalneVel.Utils;
using ReportCode = ReportHelper.ReportCode;

#region Publics
#endregion

#region Internals

/// <summary>
/// Sends one login per attachment. result moves from READY to STARTED, then to SUCCESS or ERROR,
/// and a failed attempt starts a cool-off of AdConfig.LoginRetryDelay seconds.
/// </summary>
internal sealed class LoginRequest : AdSpaceStatus
{
	internal enum LoginResult
	{
		READY,
		STARTED,
		SUCCESS,
		ERROR,
		ABORT,
		RESTART
	}

	private LoginResult result = LoginResult.READY;
	private float elapsed = 0;
	private float progress = 0;
	/// <summary>
	/// Starts one full delay in the past, so IsCoolingOff is false from time 0: with a delay of 5,
	/// 0 - (-5) = 5 is not below 5.
	/// </summary>
	private float lastAttempt = -AdConfig.LoginRetryDelay;
	private bool started = false;
	private readonly string stateName = "AdDownloadState";
	/// <summary>
	/// The key and IV are made once, in the constructor, sent with every login of this instance,
	/// and used again in OnLogin, so a reply must be encrypted with this instance's pair.
	/// </summary>
	private System.Security.Cryptography.RijndaelManaged cipher = new System.Security.Cryptography.RijndaelManaged();
	private string[] payloads = new string[]{};

	internal LoginRequest (string name) : base(name) {
		// The block size keeps its default of 128 bits, so the IV is 16 bytes and the key 32.
		cipher.KeySize = 256;
		cipher.Mode = System.Security.Cryptography.CipherMode.CBC;
		cipher.GenerateIV();
		cipher.GenerateKey();
	}

	internal LoginResult GetResult() {
		return result;
	}

	/// <summary>
	/// Forgets the last result and its cool-off, so that a retry starts at once.
	/// </summary>
	internal void Reset() {
		result = LoginResult.READY;
		lastAttempt = -AdConfig.LoginRetryDelay;
	}

	/// <summary>
	/// The user-matching addresses of the last login; never null.
	/// </summary>
	internal string[] GetUserMatching() {
		return payloads;
	}

	/// <summary>
	/// True while the last failed attempt is less than one cool-off period ago.
	/// </summary>
	internal bool IsCoolingOff(float time) {
		return time - lastAttempt < AdConfig.LoginRetryDelay;
	}

	/// <summary>
	/// A new attempt starts from READY; the cool-off of a failed one stays in force.
	/// </summary>
	internal override void Attach(AdSpaceStatus state) {
		isAttached = true;
		// started is cleared only here, so Tick posts at most one login per attachment; another
		// try after an ERROR needs a new Attach.
		started = false;
		result = LoginResult.READY;
	}

	internal override void Detach(AdSpaceStatus state) {
		isAttached = false;
	}

	/// <summary>
	/// Posts the login once the cool-off is over.
	/// </summary>
	internal override void Tick(float updateTime) {
		// elapsed takes the previous Tick's time and progress the current one; OnLogin uses
		// progress as the time of a failed attempt.
		elapsed = progress;
		progress = updateTime;

		if(!started && !IsCoolingOff(updateTime)) {
			started = true;
			result = LoginResult.STARTED;

			LitJson.JsonData login = new LitJson.JsonData();
			login["gameId"] = AdManager.GameIdValue;
			login["gameKey"] = AdManager.GameKeyValue;
			login["testMode"] = AdManager.TestMode;
			login["platform"] = (int)PlatformHelper.GetPlatformKind();
			// The device identifier bytes go out as a hex string.
			login["deviceId"] = Utility.ByteArrayToHexString(PlatformHelper.GetInstance().GetUnityIdentifier());
			login["key"] = Convert.ToBase64String(cipher.Key);
			login["iv"] = Convert.ToBase64String(cipher.IV);

			System.Collections.Specialized.NameValueCollection form = new System.Collections.Specialized.NameValueCollection();
			// The whole login object goes out as JSON text in a single form field.
			form[StringTable.Get(-660581876)] = login.ToJson();
			Logger.LogInfo(stateName + " -> " + AdConfig.LoginUrl, AdManager.VerboseMode.VERBOSE_LEVEL_3);
			AdSession.Create(AdConfig.LoginUrl, AdSession.RequestMethod.POST, new AdRequestCallback(OnLogin), form, null).Start();
		}
	}

	/// <summary>
	/// The reply's data is the session settings, encrypted with this request's key and IV.
	/// </summary>
	private void OnLogin(AdSession session) {
		// A reply that comes after Detach is ignored and leaves result as it is.
		if(!isAttached) {
			return;
		}
		HttpResponse response = session.GetResponse();
		try {
			if(!session.HasFailed() && response != null && response.StatusCode() == 200) {
				// The body text is parsed as a LoginResponse; a non-OK errorCode is logged and
				// falls through to ERROR below.
				LoginResponse reply = LitJson.JsonMapper.ToObject<LoginResponse>(ResponseReader.DecodeText(response.Body()));
				if((ReportCode)reply.errorCode == ReportCode.NETWORK_OK) {
					byte[] data = Convert.FromBase64String(reply.data);
					// TransformFinalBlock decrypts the whole buffer and removes the padding; a
					// wrong key or damaged data can throw, and the catch then turns it into ERROR.
					string json = System.Text.Encoding.UTF8.GetString(cipher.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
					LoginResponseData settings = LitJson.JsonMapper.ToObject<LoginResponseData>(json);
					AdConfig.ApplyLoginResponse(settings);
					AdManager.SetPendingLoginId(settings.sessionID);
					payloads = reply.userMatching == null ? new string[]{} : reply.userMatching;
					result = LoginResult.SUCCESS;
					return;
				}
				Logger.LogWarning("Login-Error: " + reply.errorMessage + " (" + reply.errorCode + ")");
			}
		} catch(Exception e) {
			Logger.LogError("Login-Error: " + e.Message);
		}
		// Every path but success ends here. The failure time is the last Tick's time, not the time
		// the reply came, and the cool-off runs from it.
		result = LoginResult.ERROR;
		lastAttempt = progress;
	}
}

/// <summary>
/// Base of the ad space states. Two states are equal when their names match, so distinct instances
/// with the same name compare equal.
/// </summary>
internal abstract class AdSpaceStatus
{
	internal abstract void Tick(float updateTime);

	internal abstract void Attach(AdSpaceStatus state);

	internal abstract void Detach(AdSpaceStatus state);

	protected string name;
	protected bool canRun = true;
	protected bool isAttached = false;

	internal AdSpaceStatus(string stateName) {
	    name = stateName;
	}

	internal string GetName() {
		return name;
	}

	internal bool IsReadyToLeave() {
		return canRun;
	}

	public override bool Equals(object obj) {
		return (this) == ((AdSpaceStatus)obj);
	}

	public override int GetHashCode() {
		return base.GetHashCode();
	}

	public static bool operator==(AdSpaceStatus left, AdSpaceStatus right) {
		if(ReferenceEquals(left, right)) {
			return true;
		}

		// The casts to object keep these null checks from calling this operator again.
		if(((object)left == null || (object)right == null)) {
			return false;
		}

		return left.name == right.name;
	}
	public static bool operator!=(AdSpaceStatus left, AdSpaceStatus right) {
		return !(left == right);
	}
}

internal sealed partial class LoggedInState : AdSpaceStatus
{
	private IdleMode idleMode = IdleMode.NONE;
	private float elapsed = 0;
	private float progress = 0;

	internal LoggedInState(string name) : base(name) {
	}

	internal enum IdleMode {
		NONE,
		IDLE,
		PINGING
	}

	internal override void Attach(AdSpaceStatus state) {
		isAttached = true;
		idleMode = IdleMode.NONE;
	}

	internal override void Detach(AdSpaceStatus state) {
		isAttached = false;
	}

	/// <summary>
	/// Counts the seconds without user input into AdManager.UserInactivity, and pings the
	/// session every AdConfig.SessionPingInterval seconds.
	/// </summary>
	internal override void Tick(float updateTime) {
		// The first Tick after Attach sets both clocks, so its inactivity step is 0 and the ping
		// interval counts from here.
		if(idleMode == IdleMode.NONE) {
			idleMode = IdleMode.IDLE;
			progress = updateTime;
			elapsed = updateTime;
		}
		// Each Tick without input adds the time since the previous Tick, and any input sets the
		// count back to 0: ticks at 10.0 and 10.5 with no input add 0.5.
		AdManager.UserInactivity = Utility.HasUserInput() ? 0 : AdManager.UserInactivity + updateTime - progress;
		progress = updateTime;

		// PINGING blocks more pings until OnPing runs. With an interval of 30 and the first Tick
		// at 10, the first ping goes on the first Tick at or after 40, and the interval then
		// counts from that Tick.
		if(idleMode == IdleMode.IDLE && updateTime - elapsed >= AdConfig.SessionPingInterval) {
			idleMode = IdleMode.PINGING;
			elapsed = updateTime;
			System.Collections.Specialized.NameValueCollection form = new System.Collections.Specialized.NameValueCollection();
			form[StringTable.Get(-660584171)] = AdManager.GetPendingLoginId();
			AdSession.Create(AdConfig.PingUrl, AdSession.RequestMethod.POST, new AdRequestCallback(OnPing), form, null).Start();
		}
	}

	/// <summary>
	/// Code 4 means the session is gone: log in again.
	/// </summary>
	private void OnPing(AdSession session) {
		// Back to IDLE so that pinging goes on, or to NONE when the state has been detached.
		idleMode = isAttached ? IdleMode.IDLE : IdleMode.NONE;
		HttpResponse response = session.GetResponse();
		// A failed or non-200 ping is dropped; a new login starts only when IsCodeFour holds for
		// the parsed errorCode.
		if(isAttached && !session.HasFailed() && response != null && response.StatusCode() == 200) {
			PingResponse reply = LitJson.JsonMapper.ToObject<PingResponse>(ResponseReader.DecodeText(response.Body()));
			if(ReportHelper.IsCodeFour(reply.errorCode)) {
				AdManager.RetryLogin();
			}
		}
	}
}

/// <summary>
/// Sends the addresses in order, one request in flight at a time; IsDone reports when the last one
/// went out.
/// </summary>
internal sealed class UserMatchingState : AdSpaceStatus
{
	private static readonly float retryDelay = 3;
	private string[] payloads = null;
	/// <summary>
	/// Starts at 0, so the first address goes out on the first Tick; after a failure it holds the
	/// time of the next try.
	/// </summary>
	private float timer;
	private int index = 0;
	private bool sending = false;

	internal UserMatchingState(string[] payloads) :
		base("AdReportingState") {

			this.payloads = payloads;
		}

	/// <summary>
	/// True when every user-matching address went out.
	/// </summary>
	internal bool IsDone() {
		return index >= payloads.Length;
	}

	internal override void Attach(AdSpaceStatus state) {
		isAttached = true;
	}

	internal override void Detach(AdSpaceStatus state) {
		isAttached = false;
	}

	/// <summary>
	/// Sends one address at a time; a failed one is sent again retryDelay seconds later.
	/// </summary>
	internal override void Tick(float updateTime) {
		if(!sending && !IsDone() && updateTime >= timer) {
			sending = true;
			AdSession.Create(payloads[index], AdSession.RequestMethod.GET, new AdRequestCallback(OnSent), null, null).Start();
		}
	}

	private void OnSent(AdSession session) {
		sending = false;
		HttpResponse response = session.GetResponse();
		if(!session.HasFailed() && response != null && response.StatusCode() == 200) {
			// Only a 200 moves on to the next address; with 3 addresses, IsDone turns true after
			// the third success.
			index++;
		} else {
			// The retry time counts from AdManager.TimeNow when the reply comes: a failure at 12
			// is tried again on the first Tick at or after 15.
			timer = AdManager.TimeNow + retryDelay;
		}
	}
}

internal sealed partial class RequestState : AdSpaceStatus {

	internal enum RequestResult {
		NONE,
		DOWNLOADING,
		COMPLETED,
		PLAY_MOVIE,
		READY,
		ERROR
	}

	internal RequestResult State() {
		return state;
	}
	
	internal void State(RequestResult value) {
		state = value;
	}
	
	internal float Progress() {
		return progress;
	}
	
	internal void Progress(float value) {
		progress = value;
	}
	
	internal float Elapsed() {
		return elapsed;
	}
	
	internal void Elapsed(float value) {
		elapsed = value;
	}
	
	internal AdSpace Space() {
		return space;
	}
	
	internal void Space(AdSpace value) {
		space = value;
	}

	private RequestResult state = RequestResult.NONE;
	private float progress = 0;
	private float elapsed = 0;
	private AdSpace space = null;
	private string requestedUrl = string.Empty;
	/// <summary>
	/// Set by ContactState.Detach when the server had no ad; StartDownload then asks AdTracker for
	/// a none content instead of the space's content id.
	/// </summary>
	internal bool useAlternate = false;
	private AdSpaceCategory category = AdSpaceCategory.UNDEFINED;
	private bool cacheable = false;

	internal RequestState(string name) : base(name) {
	}

	/// <summary>
	/// NONE tries the start again on each Tick until the login is done, COMPLETED tries PlayContent
	/// again until it takes the content, and PLAY_MOVIE turns into READY on the next Tick.
	/// DOWNLOADING, READY and ERROR wait.
	/// </summary>
	internal override void Tick(float updateTime) {
		Elapsed(Progress());
		Progress(updateTime);

		switch(State()) {
			
			case RequestResult.NONE:
				StartDownload();
				break;
			
			case RequestResult.COMPLETED:
				PlayContent(space.GetContent());
				break;
			
			case RequestResult.PLAY_MOVIE:
				State(RequestResult.READY);
				break;
				
			default:
				break;
		}
	}
	
	internal override void Attach(AdSpaceStatus state) {
		isAttached = true;
		// Category and cacheable come from the ContactState that answered the content request; any
		// other previous state keeps the old values and is only logged.
		if (state is ContactState) {
			category = (state as ContactState).category;
			cacheable = (state as ContactState).cacheable;
		} else {
			Logger.LogError("Unexpected previous state in RequestState: " + state.GetName() + ".");
		}
		StartDownload();
	}
	
	internal override void Detach(AdSpaceStatus state) {
		// Back to NONE, so the next Attach starts a new download.
		State(RequestResult.NONE);
		isAttached = false;
	}

	private void StartDownload() {
		// Runs only from NONE and while logged in; otherwise the state stays NONE and Tick tries
		// again.
		if(State() == RequestResult.NONE) {
			Vector2 formatSize = space.GetFormatSize();
			string contentId = space.GetContentId();
			// An alpha texture is used only where the space allows one.
			TextureFormat format = space.AllowAlphaTexture ? TextureFormat.RGBA32 : TextureFormat.RGB24;

			// requestedUrl filters OnContentLoaded: it holds the content id, or for a none content
			// the url that AdTracker builds from the category bits and size.
			requestedUrl = contentId;

			if(AdManager.IsLogin()) {
				State(RequestResult.DOWNLOADING);
				
				if(useAlternate) {
					requestedUrl = AdTracker.RequestContent(space.CategoryBits, (int)formatSize.x, (int)formatSize.y, format, new AdSpaceBinding(space, new ResultCallback(OnContentLoaded)));
				} else {
					AdTracker.RequestContent(contentId, category, (int)formatSize.x, (int)formatSize.y, format, new AdSpaceBinding(space, new ResultCallback(OnContentLoaded)), cacheable);
				}
			}
		}
	}
	
	private void OnContentLoaded(AdContent content) {
		// Handlers left from a request for another url are ignored.
		if(content != null && requestedUrl != content.Url) {
			return;
		}
		// AdContent compares by Url, so a content with the same url as the space's current one is
		// skipped, and the state stays DOWNLOADING.
		if(content != null && content != space.GetContent()) {
			
			content.AddSpace(space);
			space.SetContent(content);

			// AdContent.Update calls this handler once the content is READY or ERROR, so anything
			// but READY counts as a failed load.
			if(content.GetStatus() == AdContent.ContentStatus.READY) {
				Logger.LogInfo("Background downloaded!", AdManager.VerboseMode.VERBOSE_LEVEL_3);
				space.NotifyInitDone(true);
				State(RequestResult.COMPLETED);
			} else {
				space.NotifyInitDone(false);
				State(RequestResult.ERROR);
			}
		}
	}
	
	private void PlayContent(AdContent content) {
		// While the space doesn't allow it to proceed, nothing happens, and Tick calls again on
		// each Tick in COMPLETED.
		if(content != null && content.GetStatus() == AdContent.ContentStatus.READY && space.ProceedOnFinishDownload) {
			// A none content is not applied to the space, but it still moves the state on.
			if(!content.IsNoneContent()) {
				if(space.IsVideo()) {
					AudioSource audioSource = space.SpaceObject.GetComponent<AudioSource>();
					
					// A video needs an AudioSource on the space's object; one is added when
					// missing.
					if(audioSource == null) {
						audioSource = space.SpaceObject.AddComponent<AudioSource>();
					}
					// The last argument is true only for a thumbnail stream; video content of any
					// other kind is not applied.
					if(content.Kind == AdContent.ImageFormat.VIDEO_STREAM) {
						space.ApplyContent(content, audioSource, false);
					} else if(content.Kind == AdContent.ImageFormat.VIDEO_STREAM_THUMB) {
						space.ApplyContent(content, audioSource, true);
					}
					
				} else if( content.Kind == AdContent.ImageFormat.IMAGE ||
					content.Kind == AdContent.ImageFormat.IMAGE_TEXT ||
					content.Kind == AdContent.ImageFormat.FRAMES) {
					space.ApplyContent(content, (AudioSource)null, false);
				}
			}
			Logger.LogInfo("Video downloaded!", AdManager.VerboseMode.VERBOSE_LEVEL_3);
			State(RequestResult.PLAY_MOVIE);
		}
	}
}

internal sealed partial class ContactState : AdSpaceStatus
{
	internal enum ContactResult
	{
		NONE,
		PROCESSING,
		FINISHED,
		ERROR_ON_SERVER,
		ERROR_ON_CONTENT
	}

	/// <summary>
	/// Built from the space on each Attach and reused for the first send and for every retry.
	/// </summary>
	private AdContentRequest request;
	private ContactResult phase = ContactResult.NONE;
	private float progress = 0;
	private float elapsed = 0;
	/// <summary>
	/// Id of the newest send; replies that carry another id are dropped.
	/// </summary>
	private ulong token = 0;
	private AdSpace space = null;

	/// <summary>
	/// Keyed by send id; each entry keeps the request and its attempt number.
	/// </summary>
	internal KeyedQueue retryQueue = new KeyedQueue();
	internal AdSpaceCategory category = AdSpaceCategory.UNDEFINED;
	internal bool cacheable = false;

	internal ContactState(string name) : 
		base(name) {
	}

	internal ContactResult Phase() {
		return phase;
	}
	
	internal void Phase(ContactResult value) {
		phase = value;
	}
	
	internal float Progress() {
		return progress;
	}
	
	internal void Progress(float value) {
		progress = value;
	}
	
	internal float Elapsed() {
		return elapsed;
	}
	
	internal void Elapsed(float value) {
		elapsed = value;
	}
	
	internal AdSpace Space() {
		return space;
	}
	
	internal void Space(AdSpace value) {
		space = value;
	}
	
	internal ulong Token() {
		return token;
	}
	
	internal void Token(ulong value) {
		token = value;
	}

	internal override void Tick(float updateTime) {
		Elapsed(Progress());
		Progress(updateTime);
		
		switch(Phase()) {
			
		case ContactResult.NONE:
			StartRequest();
			break;
			
		default:
			break;
		}
	}

	/// <summary>
	/// A new request object for each attachment; the send itself waits in StartRequest until the
	/// login is done.
	/// </summary>
	internal override void Attach(AdSpaceStatus state) {
		isAttached = true;
		request = space.CreateContentRequest();
		StartRequest();
	}

	internal override void Detach(AdSpaceStatus state) {
		// When a RequestState comes next, it learns whether the server had no ad
		// (ERROR_ON_SERVER), which makes it load a none content.
		if(state != null && state.GetType() == typeof(RequestState)) {
			RequestState requestState = (RequestState)state;
			requestState.useAlternate = Phase() == ContactResult.ERROR_ON_SERVER;
		}
		Phase(ContactResult.NONE);
		isAttached = false;
	}

	private void StartRequest() {
		// Sends once per attachment: the phase leaves NONE here and goes back to it only in
		// Detach; retries go straight through SendRequest.
		if(Phase() == ContactResult.NONE && AdManager.IsLogin()) {
			Phase(ContactResult.PROCESSING);
			
			Logger.LogInfo(name + " -> RESQUESTING", AdManager.VerboseMode.VERBOSE_LEVEL_3);
			SendRequest(request, 1);
		}
	}

	/// <summary>
	/// Returns the first response whose adSpaceName matches; null when the array is null or nothing
	/// matches.
	/// </summary>
	internal static AdContentResponse FindResponse(AdContentResponse[] responses, string spaceName) {
		if(responses == null) {
			return null;
		}

		foreach(AdContentResponse response in responses) {
			if(spaceName == response.adSpaceName) {
				return response;
			}
		}
		return null;
	}
	
	private void OnResponse(SendQueue<AdContentResponse>.SendingResponse result, ulong id) {
		// A reply to an older send, or one that comes after Detach, only drops its retry entry.
		if(id != Token() || !isAttached) {
			retryQueue.RemoveKey(id);
			return;
		}
		bool failed = false;
		Phase(ContactResult.FINISHED);
		
		// The entry is taken out here; a retry below queues the request again under the new token.
		KeyedQueue.QueueItem item = retryQueue.Dequeue(id);
		bool retry = false;

		if((ReportCode)result.errorCode == ReportCode.NETWORK_OK) {
			AdContentResponse response = FindResponse(result.data, space.GetSpaceName());
			
			if(response != null) {
				if((ReportCode)response.errorCode != ReportCode.NETWORK_OK) {
					failed = true;
					Logger.LogWarning("WebService Error "+ name +": " + response.errorMessage + " (" + response.errorCode +")");
					
					if((ReportCode)response.errorCode == ReportCode.NO_AD_AVAILABLE) {
						// Having no ad is not a failure: the space is forced as
						// AdConfig.TrackNoneContacts says, and ERROR_ON_SERVER makes the next
						// RequestState load a none content.
						space.SetForced(AdConfig.TrackNoneContacts);
						retry = false;
						failed = false;
						Phase(ContactResult.ERROR_ON_SERVER);
					
					} else if(ReportHelper.IsCodeFour(response.errorCode)) {
						// failed is set and retry stays false, so the content ends as
						// ERROR_ON_CONTENT while a new login runs.
						AdManager.RetryLogin();
					
					} else {
						// A retry needs tryCount < MaxAttempts, so at most MaxAttempts sends are made.
						// With 3, attempts 1 and 2 resend and attempt 3 stops.
						retry = (item != null && item.tryCount < AdConfig.MaxAttempts);
					}
				
				} else {
					// Success: the space gets the content url and landing url, and category and
					// cacheable are kept for RequestState.Attach.
					space.SetContentId(response.url);
					space.SetLandingUrl(response.takeoverUrl);
					category = (AdSpaceCategory)response.adSpaceCategory;
					cacheable = response.cacheable;
				}
			} else {
				// A reply that is OK but has no entry for this space is handled like a network
				// failure and can be retried.
				Logger.LogWarning("WebService Error: " + result.errorMessage + " (" + result.errorCode +")");
				failed = true;
				retry = (item != null && item.tryCount < AdConfig.MaxAttempts);
			}
		
		} else {
			Logger.LogWarning("WebService Error: " + result.errorMessage + " (" + result.errorCode +")");
			failed = true;
			
			if(ReportHelper.IsCodeFour(result.errorCode)) {
				AdManager.RetryLogin();
			
			} else {
				retry = (item != null && item.tryCount < AdConfig.MaxAttempts);
			}
		}
		
		if(failed) {
			if(retry) {
				// The phase stays FINISHED while the retry is in flight, and Tick does nothing in
				// that phase.
				AdContentRequest retryRequest = (AdContentRequest)item.payload;
				SendRequest(retryRequest, item.tryCount + 1);
			
			} else {
				// No retry is left or allowed, so the space is told that its init failed.
				Phase(ContactResult.ERROR_ON_CONTENT);
				space.NotifyInitDone(false);
			}
		
		} else {
			
			// Only a handled reply, ad or no ad, passes the last Tick time to
			// OverrideDebugTimeOffset.
			AdManager.OverrideDebugTimeOffset(Progress());
		}
	}
	
	/// <summary>
	/// Each send replaces Token, so only the newest reply is handled. The retry entry stores the
	/// attempt number as its tryCount.
	/// </summary>
	internal void SendRequest(AdContentRequest request, int tryCount) {
		Token(AdManager.AdContentQueue.Enqueue(request, AdConfig.ContentRequestUrl, new SendResponseCallback<AdContentResponse>(OnResponse)));
		retryQueue.Enqueue(Token(), request, tryCount);
	}
}
#endregion
