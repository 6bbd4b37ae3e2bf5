/// <summary>
/// The body of a request or response: its bytes, a name, its length, its content type and whether
/// it is a file.
/// </summary>
internal interface IHttpBody
{
	byte[] GetBytes();
	void SetBytes(byte[] bytes);
	string GetName();
	void SetName(string name);
	long GetLength();
	void SetLength(long length);
	string GetContentType();
	void SetContentType(string contentType);
	bool IsFile();
	void SetIsFile(bool isFile);
}
