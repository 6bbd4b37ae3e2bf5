/*
 * Drives all pending AdSession requests and picks the transport each new request uses.
 * UpdateSessions ticks every queued session with the current time and drops those that report
 * completion. CreateHandler returns an HttpRequestJob on iOS or once the suspended flag is set,
 * and a WwwRequestJob otherwise. AdSession sets that flag when its handler is disabled, so every
 * handler created afterwards is HttpRequestJob.
 */
using System.Collections.Generic;
using TalneVel;

internal static class AdScheduler
{
    private static bool suspended = false;
    private static List<AdSession> sessions = new List<AdSession>();

    internal static bool IsSuspended()
    {
        return suspended;
    }

    internal static void SetSuspended( bool value )
    {
        suspended = value;
    }

    internal static void UpdateSessions( float now )
    {
        // Walking backwards lets RemoveAt(i) drop a finished session without shifting the entries
        // that are still to be visited.
        int i = sessions.Count;
        while( i > 0 )
        {
            i--;
            sessions[i].Tick( now );
            if( sessions[i].HasCompleted() )
            {
                sessions.RemoveAt( i );
            }
        }
    }

    internal static ChannelBase CreateHandler()
    {
        if( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer )
            return new HttpRequestJob( true );
        if( AdScheduler.IsSuspended() )
            return AdScheduler.CreateServerHandler();
        return new WwwRequestJob( false );
    }

    internal static ChannelBase CreateServerHandler()
    {
        return new HttpRequestJob( true );
    }

    internal static void Enqueue( AdSession session )
    {
        sessions.Add( session );
    }
}
