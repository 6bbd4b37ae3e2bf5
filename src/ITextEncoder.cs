/// <summary>
/// Converts text into ASCII bytes.
/// </summary>
internal interface ITextEncoder
{
	byte[] ToAsciiBytes(string text);
}
