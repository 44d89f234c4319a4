internal static partial class FeatureFlags {
	/// <summary>
	/// Private flag in this part of the partial class; it starts false, the default for bool.
	/// </summary>
	private static bool isEnabled;
}
