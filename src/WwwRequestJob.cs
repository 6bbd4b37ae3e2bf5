/*
 * Runs a request through Unity's WWW class instead of a worker thread. Start builds the WWW
 * object, a GET with optional headers or a form POST with optional headers, and IsDone and
 * HasError read completion and errors straight from it. Because that state lives in the WWW
 * object, SetDone and SetError do nothing, and Cancel repeats Start with the stored arguments.
 * CurrentResponse turns the finished WWW into an HttpResponse: status 200 on success, 666 when WWW
 * reports an error or reading it throws.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using TalneVel;

// WWW-based version of the request job
sealed internal class WwwRequestJob: ChannelBase
{	
	private WWW www;
	private string url;
	private AdSession.RequestMethod method;
	private NameValueCollection dataCollection;
	private NameValueCollection headerCollection;
	private HttpResponse resCache = null;
	/// <summary>
	/// Makes HasError log a given error only once; it resets when HasError next sees no error.
	/// </summary>
	private bool isErrorException = false;

	
	public WwwRequestJob(bool enabled): base(enabled)
	{
	}
	
	#region ChannelBase
	/// <summary>
	/// The response is built once, on the first call after completion, and then served from the
	/// cache until the next Start.
	/// </summary>
	public override HttpResponse CurrentResponse()
	{
		if (this.IsDone() && resCache == null)
		{
			this.resCache = GetHttpResponse();
		}
		return resCache;
	}
	
	public override bool IsDone()
	{
		// False before the first Start, since www is still null then.
		return this.www != null && www.isDone;
	}

	protected override void SetDone(bool value)
	{
		// nothing
	}

	public override bool HasError()
	{
		bool result = this.www != null && www.error != null && www.error != string.Empty;
		
		if (result && !this.isErrorException)
		{
			Logger.LogError(this.www.error);
			this.isErrorException = true;
		}
		else if (!result)
		{
			this.isErrorException = false;
		}
		
		return result;
	}

	protected override void SetError(bool value)
	{
		// nothing
	}

	public override void Start(string url, AdSession.RequestMethod method, NameValueCollection dataCollection, NameValueCollection headerCollection)
	{
		this.url = url;
		this.method = method;
		this.dataCollection = dataCollection;
		this.headerCollection = headerCollection;
		// Clearing the cache makes CurrentResponse rebuild from the new WWW once it completes.
		this.resCache = null;

		if (method == AdSession.RequestMethod.GET)
		{
			if (headerCollection != null && headerCollection.Count > 0)
			{
				Hashtable headers = new Hashtable();
				string[] keys = headerCollection.AllKeys;
				foreach (string key in keys)
				{
					headers[key] = headerCollection[key];
				}
				
				this.www = new WWW(url, null, headers);
			}
			else
			{
				this.www = new WWW(url);
			}
		}
		else
		{
			WWWForm form = new WWWForm();
			if (dataCollection != null)
			{
				foreach (string key in dataCollection)
				{
					form.AddField(key, dataCollection[key]);
				}
			}
			
			if (headerCollection != null && headerCollection.Count > 0)
			{
				// Starts from the form's own headers, which include its content type, and adds the
				// caller's headers to them; a caller header with the same name replaces the
				// form's.
				Hashtable headers = form.headers;
				byte[] data = form.data;
				
				string[] keys = headerCollection.AllKeys;
				foreach (string key in keys)
				{
					headers[key] = headerCollection[key];
				}
				
				this.www = new WWW(url, data, headers);
			}
			else
			{
				this.www = new WWW(url, form);
			}
		}
	}
	
	public override  void Cancel()
	{
		this.Start(this.url, this.method, this.dataCollection, this.headerCollection);
	}


	private HttpResponse GetHttpResponse()
	{
		HttpResponse response = new HttpResponse();
		
		// The redirect URI is always the URL given to Start.
		response.RedirectUri(new System.Uri (this.url));
		
		try
		{
			// Here only null counts as no error, while HasError also treats an empty string as no
			// error.
			if (www.error != null)
			{
				Logger.LogError(www.error);
				response.StatusCode(666);
			}
			else
			{
				response.Headers(new System.Net.WebHeaderCollection());
				
				foreach (System.Collections.Generic.KeyValuePair<string,string> pair in www.responseHeaders)
				{
					response.Headers().Add(pair.Key, pair.Value);
				}
				
				UploadPart body = new UploadPart();
				body.WriteData(www.bytes);
				body.WriteLength(www.size);
				body.WriteContentType(ResponseReader.ReadContentType(response.Headers()));
				
				response.Body(body);
				
				response.StatusCode(200);
			}
		}
		catch (System.Exception e)
		{
			Logger.LogError(StringTable.Get(-660581470) + e.Message);

			response.StatusCode(666);
		}
		
		return response;
	}
	#endregion ChannelBase
}
