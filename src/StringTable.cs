// Stand-in for the SDK's hidden string table. The real table is not part of this source and is
// not decoded here: each key is returned as its own invariant text, so distinct keys stay
// distinct (state names are compared by name) and no hidden text is revealed.
internal static class StringTable
{
	internal static string Get(int id)
	{
		return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
}
