/*
 * Produces readable text for a space's WebFiles toggle, either as its current value or as a change
 * relative to earlier settings.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models.Spaces;

/// <summary>
///     MorphX Web-Server Spaces: Common WebFiles Feature Configurations.
/// </summary>
[Serializable]
public sealed partial class WebFilesFeatureConfiguration : FeatureConfigurationBase
{
    /// <summary>
    /// Toggle state for WebFiles in this space, read by both description methods.
    /// </summary>
    internal SpaceFeatureToggle @switch;
    public override HumanReadableDescription ToHumanReadable()
    {
        // F# printf %A formats the toggle, and the text is quoted after the WebFiles label.
        return new HumanReadableDescription().Add("WebFiles " + "'" + PrintfModule.PrintFormatToStringThen(new PrintfFormat<string, Unit, string, string, SpaceFeatureToggle>("%A%P()", new object[] { @switch }, new Type[] { typeof(SpaceFeatureToggle) })) + "'");
    }

    public override HumanReadableDescription ToHumanReadable(FeatureConfigurationBase prevSettings)
    {
        HumanReadableDescription hrDescr = new HumanReadableDescription();
        // Compares with F# generic equality; when the earlier toggle matches, the returned
        // description has no entry, otherwise just the new value is added, not the previous one.
        if (!@switch.Equals(prevSettings.@switch, LanguagePrimitives.GenericEqualityComparer))
        {
            HumanReadableDescription _x = hrDescr.Add("WebFiles " + "'" + PrintfModule.PrintFormatToStringThen(new PrintfFormat<string, Unit, string, string, SpaceFeatureToggle>("%A%P()", new object[] { @switch }, new Type[] { typeof(SpaceFeatureToggle) })) + "'");
        }

        return hrDescr;
    }
}
