/// <summary>
/// One entry of a multipart form: its bytes, boundary line included.
/// </summary>
internal interface IFormEntry
{
	byte[] ToBytes(string boundary);
}
