/*
 * Renders this API server feature's toggle as human-readable text, either in full or only as a
 * change from an earlier configuration.
 */
using System;
using System.Collections.Generic;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models.Spaces
{
    [Serializable]
    public sealed partial class ApiServerFeatureConfiguration : FeatureConfigurationBase
    {
        internal SpaceFeatureToggle @switch;

        public override Scheduler.HumanReadableDescription ToHumanReadable()
        {
            return new HumanReadableDescription()
                       .Add($$"""ApiServer '{{@switch}}'""");
        }
        public override Scheduler.HumanReadableDescription ToHumanReadable(FeatureConfigurationBase prevSettings)
        {
            // prevSettings must be an ApiServerFeatureConfiguration, or this cast throws
            // InvalidCastException.
            var prevApiSrvr = (ApiServerFeatureConfiguration)prevSettings;
            HumanReadableDescription buffer = new HumanReadableDescription();
            // When the toggle is unchanged, the description stays empty; otherwise only the new
            // value is reported.
            if(!EqualityComparer<SpaceFeatureToggle>.Default.Equals(@switch, prevApiSrvr.@switch)) buffer.Add($$"""ApiServer '{{@switch}}'""");
            return buffer;
        }
    }
}
