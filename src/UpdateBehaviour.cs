using UnityEngine;

/// <summary>
/// This is an internal class used for inter-Unity/JavaScript communication.
/// </summary>
internal sealed class UpdateBehaviour : MonoBehaviour
{
	protected float startTime;
	protected string contentUrl;
	protected string targetUrl;
	/// <summary>
	/// Guards contentUrl and targetUrl, which the setters write and Update reads and hands over.
	/// </summary>
	protected object syncLock = new object();

	/// <summary>
	/// Zero by default, so unless SetDelay is called first, the delay is over on the first frame
	/// after Start.
	/// </summary>
	protected float delaySeconds = 0f;

	/// <summary>
	/// Parameter to set the delay after which
	/// the registration is given up.
	/// </summary>
	public void SetDelay(float timeout)
	{
		this.delaySeconds = timeout;
	}

	/// <summary>
	/// Parameter to set the target url.
	/// </summary>
	public void SetTargetUrl(string theTargetUrl)
	{
		lock (this.syncLock)
		{
			this.targetUrl = theTargetUrl;
		}
	}

	/// <summary>
	/// Parameter to set the content url.
	/// </summary>
	public void SetContentUrl(string theContentUrl)
	{
		lock (this.syncLock)
		{
			this.contentUrl = theContentUrl;
		}
	}

	private void Start()
	{
		// The object's name is passed as all four arguments and spliced in unescaped, so a quote
		// in the name would break the script.
		Application.ExternalEval(
			@"document.getElementById('ralbevia-sdk-canvas').ga_addCallbacks" +
			"('" + gameObject.name + "'," +
			"'" + gameObject.name + "'," +
			"'" + gameObject.name + "'," +
			"'" + gameObject.name + "');");
		// The give-up delay is counted from here.
		this.startTime = Time.time;
	}

	private void Update()
	{
		lock (this.syncLock)
		{
			if ((this.contentUrl != null) && (this.targetUrl != null))
			{
				// Both values registered, hand them over to the helper.
				TalneVel.Utils.WebHelper helper = TalneVel.Utils.PlatformHelper.GetInstance() as TalneVel.Utils.WebHelper;
				helper.SetPageAddress(this.targetUrl);
				helper.SetUserAgent(this.contentUrl);
				helper.behaviourAttached = true;

				// Destroy only takes effect after this frame, so the timeout block below can still
				// run in this same call.
				Destroy(this.gameObject);
			}

			// If the delay has passed, consider browser dead.
			if (Time.time > (this.startTime + this.delaySeconds))
			{
				// Hand over the registered ones at least
				TalneVel.Utils.WebHelper helper = TalneVel.Utils.PlatformHelper.GetInstance() as TalneVel.Utils.WebHelper;
				if (this.contentUrl != null)
				{
					helper.SetUserAgent(this.contentUrl);
				}
				if (this.targetUrl != null)
				{
					helper.SetPageAddress(this.targetUrl);
				}
				helper.behaviourAttached = true;

				Destroy(this.gameObject);
			}
		}
	}
}
