/*
 * Defines two models for a started space task. The temp-data model serializes ProjectName under
 * the short JSON key "pn". The view model carries the space name, its normalized form and the
 * project name.
 */
using Newtonsoft.Json;

namespace Morph.Server.WebConsole.ViewModels;

public class SpaceTaskStartedTempDataModel
{
    [JsonProperty("pn")]
    public string ProjectName { get; set; }
}

public class SpaceTaskStartedViewModel
{
    public string SpaceName { get; set; }
    public string SpaceNameNormalized { get; set; }
    public string ProjectName { get; set; }
}
