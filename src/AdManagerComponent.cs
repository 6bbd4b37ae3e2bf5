/*
 * Passes Unity's per-frame messages to the static AdManager. Awake comes first: it picks a web
 * helper under the web player and the plain helper otherwise, then creates the AdManager from this
 * component's fields. Those fields must therefore be set before the object's first frame. Start,
 * Update and OnGUI then call the AdManager steps of the same name, and OnRenderObject calls its
 * debug drawing.
 */
using UnityEngine;
using TalneVel;
using TalneVel.Utils;

/// <summary>
/// The component a game puts into its scene: it holds the AdManager's settings and hands Unity's
/// calls on to the AdManager.
/// </summary>
public class AdManagerComponent : MonoBehaviour
{
	public KeyCode debugScrollHold1 = KeyCode.None;
	public KeyCode debugScrollHold2 = KeyCode.None;
	public KeyCode debugScrollUp = KeyCode.PageUp;
	public KeyCode debugScrollDown = KeyCode.PageDown;
	public KeyCode toggleDebugView = KeyCode.KeypadPlus;
	public AdManager.VerboseMode verbose = AdManager.VerboseMode.VERBOSE_LEVEL_0;
	public int gameId = -1;
	public string gameKey = string.Empty;
	public bool debugging = false;
	public bool testing = false;
	public string proxyIp = string.Empty;
	public int proxyPort = 0;
	public Vector2 debugViewInitPos = new Vector2(10f, 100f);
	public GUISkin debugSkin = null;

	protected void Awake()
	{
		PlatformHelper.SetPlatformHelper(Application.isWebPlayer ? new WebHelper() : new PlatformHelper());
		AdManager.CreateInstance(debugScrollHold1, debugScrollHold2, debugScrollUp, debugScrollDown, toggleDebugView, verbose, gameId, gameKey, debugging, testing, proxyIp, proxyPort, debugViewInitPos, debugSkin);
		AdManager.Awake();
	}

	protected void Start()
	{
		AdManager.Start();
	}

	protected void Update()
	{
		AdManager.Update();
	}

	protected void OnGUI()
	{
		AdManager.OnGUI();
	}

	protected void OnRenderObject()
	{
		AdManager.DrawDebug();
	}
}
