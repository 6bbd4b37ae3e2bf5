/// <summary>
/// A stored record made of bytes, a name, a timestamp, a label and a flag.
/// </summary>
internal interface IStoredRecord
{
	byte[] GetBytes();
	void SetBytes(byte[] bytes);
	string GetName();
	void SetName(string name);
	long GetTimestamp();
	void SetTimestamp(long timestamp);
	string GetLabel();
	void SetLabel(string label);
	bool GetFlag();
	void SetFlag(bool flag);
}
