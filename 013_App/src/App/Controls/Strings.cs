namespace App.Controls;

/// <summary>
/// The texts of the launcher list controls read by key (ItemSelectorPanel): each is the marker of its key, "_" + key.
/// </summary>
internal static class Strings
{
    public static string F_6_21 => "_" + nameof(F_6_21);

    public static string F_6_22 => "_" + nameof(F_6_22);
}
