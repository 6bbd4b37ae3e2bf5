using System.Collections.Specialized;

/// <summary>
/// A request channel with an enabled flag fixed at construction. Subclasses track completion and
/// errors.
/// </summary>
internal abstract class ChannelBase
{
   protected bool enabled;

   public abstract HttpResponse CurrentResponse();
   public abstract bool IsDone();
   protected abstract void SetDone(bool value);
   public abstract bool HasError();
   protected abstract void SetError(bool value);
   public abstract void Start(string url, AdSession.RequestMethod method, NameValueCollection fields, NameValueCollection headers);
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
