/// <summary>
/// Plain data record that pairs a key with its mJaMessage text and a comment about that key.
/// </summary>
internal struct LocalizeGenEntry
{
	public string mKey;
	public string mJaMessage;
	public string mKeyComment;
}
