namespace TalneVel
{
	/// <summary>
	/// Callback to be run when the AdContact is done generating
	/// </summary>
	/// <param name="success">If set to <c>true</c> initialization was successfull</param>
	public delegate void AdContactGeneratedCallback(bool success);
}
