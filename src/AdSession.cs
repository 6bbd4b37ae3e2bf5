using System.Collections.Specialized;
using UnityEngine;
using TalneVel;

internal sealed partial class AdSession
{
    /// <summary>
    /// One ad request, with its own retries. It keeps its callback and the handler that is
    /// currently running it.
    /// </summary>
    protected AdFormat2 Format;
    protected string SlotId = string.Empty;
    protected NameValueCollection QueryParams = null;
    protected NameValueCollection FormParams = null;
    protected HttpResponse Response = null;
    protected int Attempts = 0;
    protected static float RetryInterval = 10.0f;
    protected float LastAttemptTime = 0f;
    protected float FallbackDelay = 0f;
    protected AdRequestCallback Completed = null;

    protected ChannelBase Handler = null;
    protected bool IsDone = false;
    protected bool IsFailed = false;

    /// <summary>
    /// The request method. POST comes first, so a default value sends the form.
    /// </summary>
    internal enum AdFormat2
    {
        POST,
        GET
    }

    private AdSession()
    {

    }

    internal string GetSlotId()
    {
        return SlotId;
    }

    internal void SetSlotId( string a )
    {
        SlotId = a;
    }

    /// <summary>
    /// Response is read and written under a lock on this instance, because the handler may deliver
    /// on another thread. Tick assigns Response without taking the lock.
    /// </summary>
    internal HttpResponse GetResponse()
    {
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

    internal void SetAttempts( int a )
    {
        Attempts = a;
    }

    internal bool HasCompleted()
    {
        return IsDone;
    }

    internal bool HasFailed()
    {
        return IsFailed;
    }

    /// <summary>
    /// Builds a session without starting it. Start must be called to send the request and queue the
    /// session.
    /// </summary>
    internal static AdSession Create( string a, AdFormat2 b, AdRequestCallback d, NameValueCollection e, NameValueCollection f )
    {
        AdSession x = new AdSession();
        x.SetSlotId( a );
        x.Format = b;
        x.QueryParams = e;
        x.FormParams = f;
        x.Completed = d;
        x.Handler = AdScheduler.CreateHandler();
        return x;
    }

    /// <summary>
    /// Runs once per scheduler update. Despite its name, the parameter is compared against
    /// Time.time-based LastAttemptTime, so it is used as the current time.
    /// </summary>
    internal void Tick( float a )
    {
        if( Handler.IsDone() == false )
            return;
        // If the handler reports success, the session finishes and the callback runs exactly once.
        if( Handler.HasError() == false )
        {
            IsDone = true;
            Response = Handler.CurrentResponse();
            AdManager.OverrideDebugTimeOffset( FallbackDelay );
            if( Completed != null ) Completed( this );
        }
        else if( GetAttempts() < AdConfig.MaxAttempts )
        {
            // A disabled handler makes all future sessions use the server handler, because the
            // global suspended flag is set.
            if( Handler.IsEnabled() == false )
            {
                AdScheduler.SetSuspended( true );
                Handler = AdScheduler.CreateServerHandler();
                Handler.Start( SlotId, Format, QueryParams, FormParams );
                this.SetAttempts( GetAttempts() + 1 );
                LastAttemptTime = a;
            }
            else if( LastAttemptTime + RetryInterval <= a )
            {
                Handler.Cancel();
                this.SetAttempts( GetAttempts() + 1 );
                LastAttemptTime = a;
            }
        }
        else
        {
            // Once attempts are used up, the session completes as failed and the callback still
            // runs with the last response.
            IsFailed = true;
            IsDone = true;
            Response = Handler.CurrentResponse();
            if( Completed != null ) Completed( this );
        }
    }

    /// <summary>
    /// Counts the first send as attempt 1, so MaxAttempts 3 allows two retries.
    /// </summary>
    public void Start()
    {
        this.SetAttempts( 1 );
        LastAttemptTime = Time.time;
        Handler.Start( SlotId, Format, QueryParams, FormParams );
        AdScheduler.Enqueue( this );
    }
}
