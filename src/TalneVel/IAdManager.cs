namespace TalneVel
{
	/// <summary>
	/// Callback to be run when the AdManager is done initializing
	/// </summary>
	/// <param name="success">If set to <c>true</c> initialization was successfull</param>
	public delegate void InitDoneCallback (bool success);
}
