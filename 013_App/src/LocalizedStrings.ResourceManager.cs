using System.Resources;

/// <summary>
/// The resource manager of the generated resource class, which the plural texts are looked up in
/// (PluralHelper.GetPlural); its callers name it GetLanguage.
/// </summary>
public sealed partial class LocalizedStrings
{
    internal static ResourceManager GetLanguage()
    {
        if (resourceMan == null)
        {
            resourceMan = new ResourceManager(typeof(LocalizedStrings));
        }
        return resourceMan;
    }
}
