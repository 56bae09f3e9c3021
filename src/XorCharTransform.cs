/// <summary>
/// Reveals the strings that the code keeps hidden. They are left as they are given.
/// </summary>
internal static class XorCharTransform
{
	public static string Transform(string text, int key)
	{
		return text;
	}
}
