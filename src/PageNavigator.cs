internal sealed class PageNavigator
{
	private AdSpaceStatus current = null;
	private AdSpaceStatus pending = null;
	private AdSpaceStatus previous = null;

	internal PageNavigator()
	{
	}

	/// <summary>
	/// The current page is told it is leaving with no successor.
	/// </summary>
	internal void Clear()
	{
		if (current != null)
		{
			current.Detach(null);
		}
		current = null;
		pending = null;
		previous = null;
	}

	internal void SetPending(AdSpaceStatus status)
	{
		if (status != pending)
		{
			pending = status;
		}
	}

	internal AdSpaceStatus GetCurrent()
	{
		return current;
	}

	internal AdSpaceStatus GetPending()
	{
		return pending;
	}

	internal AdSpaceStatus GetPrevious()
	{
		return previous;
	}

	/// <summary>
	/// When the current page is ready to leave, it exits with the incoming page, and the incoming
	/// page enters with the outgoing one; until then the incoming page stays pending. Afterwards
	/// the current page updates every tick.
	/// </summary>
	internal void Advance(float updateTime)
	{
		if (pending != null)
		{
			if (current != null)
			{
				if (current.IsReadyToLeave())
				{
					current.Detach(pending);
					previous = current;
					current = pending;
					current.Attach(previous);
					pending = null;
				}
			}
			else
			{
				// With no current page, previous becomes null and the first page enters with no
				// predecessor.
				previous = current;
				current = pending;
				current.Attach(null);
				pending = null;
			}
		}

		if (current != null)
		{
			current.Tick(updateTime);
		}
	}
}
