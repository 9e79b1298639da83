/// <summary>
/// Declares a static class with no members, so it offers nothing to call.
/// </summary>
public static class Functions
{
}
