/*
 * Sends one GET or POST through a RedirectFollower on a thread-pool worker and keeps the response
 * for polling. Start builds the request, adds a form body for POST and any extra headers, then
 * queues ProcessInBackground and returns. Callers poll IsDone and HasError, whose flags share one
 * lock with the worker, and read CurrentResponse once done. Cancel re-queues the request already
 * built after clearing both flags, or marks the job done when none exists. The worker checks the
 * host's socket policy first; a failed check, a null response, a non-200 status or any exception
 * ends the job with the error flag set.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using TalneVel;
using TalneVel.Utils;

/**
 * Request job that sends its HTTP request on a worker thread and keeps
 * the resulting HttpResponse.
 */
sealed internal class HttpRequestJob: ChannelBase
{	
	private RedirectFollower http;
	/// <summary>
	/// Assigned by the worker outside the lock, before done is set; read it only after IsDone
	/// returns true.
	/// </summary>
	private HttpResponse res;
	private bool isDone;
	private bool isError;
	/// <summary>
	/// Guards isDone and isError, which the worker thread writes and the polling thread reads.
	/// </summary>
	private System.Object thisLock = new System.Object();
	
	public HttpRequestJob(bool enabled): base(enabled)
	{
		this.http = new RedirectFollower();
		this.SetDone(false);
		this.SetError(false);
	}
	
	#region ChannelBase
	public override HttpResponse CurrentResponse()
	{
		return res;
	}
	
	public override bool IsDone()
	{
		lock(this.thisLock)
		{
			return this.isDone;
		}
	}

	protected override void SetDone(bool value)
	{
		lock(this.thisLock)
		{
			this.isDone = value;
		}
	}
	
	public override bool HasError()
	{
		lock(this.thisLock)
		{
			return this.isError;
		}
	}

	protected override void SetError(bool value)
	{
		lock(this.thisLock)
		{
			this.isError = value;
		}
	}

	public override void Start(string url, AdSession.RequestMethod method, NameValueCollection dataCollection, NameValueCollection headerCollection)
	{
		UriRequest request;
		if (method == AdSession.RequestMethod.GET)
		{
			request = new GetRequest(new Uri(url));
		}
		else
		{
			request = new PostRequest(new Uri(url));
		}
		this.http.Request(request);
		
		// The proxy applies only in debug builds, and only when both an address and a nonzero port
		// are configured.
		if (AdManager.ProxyIp != string.Empty && AdManager.ProxyPort != 0 && UnityEngine.Debug.isDebugBuild)
		{
			System.Net.WebProxy proxy = new System.Net.WebProxy(AdManager.ProxyIp, AdManager.ProxyPort);
			this.http.RequestUri(proxy.Address);
		}

		if (method == AdSession.RequestMethod.POST)
		{
			List<TalneVel.Http.Common.NameValuePair> nvpList = new List<TalneVel.Http.Common.NameValuePair>();
			
			if (dataCollection != null && dataCollection.Count > 0)
			{
				foreach (string key in dataCollection)
				{
					nvpList.Add(new TalneVel.Http.Common.NameValuePair(key, dataCollection[key]));
				}
			}
			
			// A null or empty data collection leaves the POST with no body.
			if (nvpList.Count > 0)
			{
				this.http.Request().Body(new FormBody(nvpList, Encoding.UTF8));
			}
		}
		
		if (headerCollection != null)
		{
			// additional user specified headers
			this.http.Request().Headers().Add(headerCollection);
		}
		
		// Start returns at once; the job finishes on a pool thread.
		ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessInBackground), this);
	}
	
	public override  void Cancel()
	{
		// retry
		if (this.http.Request() != null)
		{
			this.SetDone(false);
			this.SetError(false);
			
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessInBackground), this);

		}
		else
		{
			Logger.Enqueue(new Logger.LogMessage(StringTable.Get(-660582017), Logger.MessageKind.INFO, AdManager.VerboseMode.VERBOSE_LEVEL_3));
			this.SetDone(true);
		}
	}
	
	private void ProcessInBackground(object o)
	{
        try
        {
            // The check uses only the scheme, host and port, with 3 as its retry argument.
            PrefetchSocketPolicy.PrefetchResult policyResult = PrefetchSocketPolicy.CheckHostPolicyWithRetry(
                this.http.Request().Uri().GetLeftPart(UriPartial.Authority), 3);
            if (policyResult == PrefetchSocketPolicy.PrefetchResult.FAIL)
            {
                Logger.Enqueue(new Logger.LogMessage(StringTable.Get(-660581727) + this.http.Request().Uri().Host, Logger.MessageKind.ERROR, AdManager.VerboseMode.VERBOSE_LEVEL_3));
                this.SetError(true);
                this.SetDone(true);
            }
            else
            {
                this.res = this.http.Send();
                
                if (this.res != null)
                {
                    // A non-200 response stays in res, so CurrentResponse still returns it while
                    // HasError is true.
                    if (this.res.StatusCode() != 200)
                    {
                        Logger.Enqueue(new Logger.LogMessage(StringTable.Get(-660581674) + HttpStatusException.DescribeStatus(this.res.StatusCode()), Logger.MessageKind.ERROR, AdManager.VerboseMode.VERBOSE_LEVEL_3));
                        this.SetError(true);
                    }
                    
                    this.SetDone(true);
                }
                else
                {
                    Logger.Enqueue(new Logger.LogMessage(StringTable.Get(-660581661), Logger.MessageKind.ERROR, AdManager.VerboseMode.VERBOSE_LEVEL_3));
                    this.SetError(true);
                    this.SetDone(true);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Enqueue(new Logger.LogMessage(StringTable.Get(-660581674) + e.Message + StringTable.Get(-660583336) + e.StackTrace, Logger.MessageKind.ERROR, AdManager.VerboseMode.VERBOSE_LEVEL_3));
            this.SetError(true);
            this.SetDone(true);
        }
	}
	#endregion ChannelBase
}
