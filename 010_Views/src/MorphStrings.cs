/// <summary>
/// The desktop's texts read as MorphStrings.&lt;name&gt; (the OneDrive connector capsule's state texts and error
/// titles): each is the language text of its name, read through the desktop's language resources (Res), where an
/// unknown name gives the name.
/// </summary>
internal static class MorphStrings
{
    public static string MorphAuthConnectorSetupCapsuleAuthorized => Res.Get(nameof(MorphAuthConnectorSetupCapsuleAuthorized));

    public static string MorphAuthConnectorSetupCapsuleNotAuthorized => Res.Get(nameof(MorphAuthConnectorSetupCapsuleNotAuthorized));

    public static string MorphAuthConnectorSetupCapsuleHostUnavailable => Res.Get(nameof(MorphAuthConnectorSetupCapsuleHostUnavailable));

    public static string WpfResourcesConnectorSetupSettingsAutorized => Res.Get(nameof(WpfResourcesConnectorSetupSettingsAutorized));

    public static string WpfResourcesConnectorSetupSettingsDeauthorized => Res.Get(nameof(WpfResourcesConnectorSetupSettingsDeauthorized));
}
