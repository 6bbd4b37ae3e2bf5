using System.Collections.Specialized;

/// <summary>
/// A request channel with an enabled flag fixed at construction. Subclasses track completion and
/// whether the response was sent.
/// </summary>
internal abstract class ChannelBase
{
   protected bool enabled;

   public abstract HttpResponse CurrentResponse();
   public abstract bool IsDone();
   protected abstract void SetResponseSent(bool value);
   public abstract bool HasError();
   protected abstract void SetDoneFlag(bool value);
   public abstract void Start(string url, AdSession.AdFormat2 format, NameValueCollection query, NameValueCollection headers);
   public abstract void Cancel();

   public ChannelBase(bool enabled)
   {
      this.enabled = enabled;
   }

   public bool IsEnabled()
   {
      return enabled;
   }
}
