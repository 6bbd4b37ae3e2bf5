/*
 * One HTTP request with retries, moved forward by AdScheduler. Create stores the request data and
 * asks AdScheduler for a handler. Start sets the attempt count to 1, starts the handler and
 * enqueues the session. Each scheduler update then calls Tick, which waits for the handler to
 * finish and ends in one of three ways: on success it stores the response and invokes the
 * callback; on an error with attempts left it switches transport or counts a timed retry; once
 * attempts run out it marks the session failed and done and invokes the callback.
 */
using System.Collections.Specialized;
using UnityEngine;
using TalneVel;

internal sealed partial class AdSession
{
    protected RequestMethod Method;
    protected string Url = string.Empty;
    protected NameValueCollection Fields = null;
    protected NameValueCollection Headers = null;
    protected HttpResponse Response = null;
    protected int Attempts = 0;
    /// <summary>
    /// Static, so every session shares the same 10-second spacing between retries.
    /// </summary>
    protected static float RetryInterval = 10.0f;
    protected float LastAttemptTime = 0f;
    protected float FallbackDelay = 0f;
    protected AdRequestCallback Completed = null;

    protected ChannelBase Handler = null;
    protected bool IsDone = false;
    protected bool IsFailed = false;

    /// <summary>
    /// The request method.
    /// </summary>
    internal enum RequestMethod
    {
        POST,
        GET
    }

    private AdSession()
    {

    }

    internal string GetUrl()
    {
        return Url;
    }

    internal void SetUrl( string url )
    {
        Url = url;
    }

    internal HttpResponse GetResponse()
    {
        // Locking on the instance lets another thread read or replace the response through these
        // accessors without interleaving.
        lock( this )
        {
            return Response;
        }
    }

    internal void SetResponse( HttpResponse aResponse )
    {
        lock( this )
        {
            Response = aResponse;
        }
    }

    internal int GetAttempts()
    {
        return Attempts;
    }

    internal void SetAttempts( int attempts )
    {
        Attempts = attempts;
    }

    internal bool HasCompleted()
    {
        return IsDone;
    }

    internal bool HasFailed()
    {
        return IsFailed;
    }

    internal static AdSession Create( string url, RequestMethod method, AdRequestCallback completed, NameValueCollection fields, NameValueCollection headers )
    {
        AdSession session = new AdSession();
        session.SetUrl( url );
        session.Method = method;
        session.Fields = fields;
        session.Headers = headers;
        session.Completed = completed;
        session.Handler = AdScheduler.CreateHandler();
        return session;
    }

    /// <summary>
    /// Runs once per scheduler update with the current time.
    /// </summary>
    internal void Tick( float now )
    {
        // Nothing happens until the handler reports done, so a session stays queued for as long as
        // its handler is busy.
        if( Handler.IsDone() == false )
            return;
        if( Handler.HasError() == false )
        {
            IsDone = true;
            Response = Handler.CurrentResponse();
            AdManager.OverrideDebugTimeOffset( FallbackDelay );
            if( Completed != null ) Completed( this );
        }
        else if( GetAttempts() < AdConfig.MaxAttempts )
        {
            if( Handler.IsEnabled() == false )
            {
                // Example: on a WwwRequestJob that reports itself disabled, the session switches
                // to an HttpRequestJob, restarts the request and counts attempt 2. Because the
                // scheduler is now suspended, later CreateHandler calls return HttpRequestJob as
                // well.
                AdScheduler.SetSuspended( true );
                Handler = AdScheduler.CreateServerHandler();
                Handler.Start( Url, Method, Fields, Headers );
                this.SetAttempts( GetAttempts() + 1 );
                LastAttemptTime = now;
            }
            else if( LastAttemptTime + RetryInterval <= now )
            {
                Handler.Cancel();
                this.SetAttempts( GetAttempts() + 1 );
                LastAttemptTime = now;
            }
        }
        else
        {
            IsFailed = true;
            IsDone = true;
            Response = Handler.CurrentResponse();
            if( Completed != null ) Completed( this );
        }
    }

    public void Start()
    {
        // The count starts at 1 so that the first send counts toward AdConfig.MaxAttempts.
        this.SetAttempts( 1 );
        LastAttemptTime = Time.time;
        Handler.Start( Url, Method, Fields, Headers );
        // The session is enqueued only after its handler has started, so the first Tick always
        // sees a running handler.
        AdScheduler.Enqueue( this );
    }
}
