/*
 * First-in, first-out list of status entries. RedirectFollower.Execute takes one entry for each
 * response it receives, so the number of entries enqueued sets how many responses are read.
 * Calling Dequeue on an empty queue throws the parameterless HttpStatusException.
 */
using System.Collections.Generic;
using TalneVel.Http;
using TalneVel.Http.Common;

internal sealed partial class StatusQueue
{
   Queue<StatusEntry> entries = new Queue<StatusEntry>();

   public StatusQueue()
   {
   }

   internal void EnqueueStatus(int code)
   {
      // Same as EnqueueStatusWithReason with a null reason.
      EnqueueStatusWithReason(code, null);
   }

   internal void EnqueueStatusWithReason(int code, string reason)
   {
      StatusEntry entry = new StatusEntry();

      entry.SetCode(code);
      entry.SetReason(reason);
      entries.Enqueue(entry);
   }

   internal bool IsEmpty()
   {
      return entries.Count == 0;
   }

   internal StatusEntry Dequeue()
   {
      if(entries.Count > 0)
      {
         return entries.Dequeue();
      }
      else
      {
         // An empty queue raises an exception instead of returning null.
         throw new HttpStatusException();
      }
   }

   internal sealed partial class StatusEntry
   {
      int code = 0;
      string reason = null;

      public StatusEntry()
      {
      }

      internal void SetCode(int value)
      {
         code = value;
      }

      internal void SetReason(string value)
      {
         reason = value;
      }

      /// <summary>
      /// Records a hop of a redirect chain: its status and the location it pointed to.
      /// </summary>
      internal void Set(int code, string location)
      {
         this.code = code;
         // The location is stored in the reason field, so after Execute each entry's reason holds
         // the resolved location and no longer the reason it was enqueued with.
         this.reason = location;
      }
   }
}
