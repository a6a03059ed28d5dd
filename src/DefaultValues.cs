/// <summary>
/// Compile-time constants for notification timing, token refresh timing and a default suffix.
/// </summary>
internal class DefaultValues
{
	public const int NotificationIntervalSeconds = 900;
	public const int TokenRefreshSeconds = 86550;
	public const string DefaultSuffix = "";
}
