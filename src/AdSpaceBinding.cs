/// <summary>
/// Pairs one ad space with the result callback to invoke for it.
/// </summary>
internal struct AdSpaceBinding
{
	internal ResultCallback handler;
	internal TalneVel.AdSpace space;

	internal AdSpaceBinding(TalneVel.AdSpace space, ResultCallback handler)
	{
		this.space = space;
		this.handler = handler;
	}
}
