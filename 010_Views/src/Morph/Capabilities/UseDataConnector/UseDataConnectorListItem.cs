/*
 * Wraps a data connector for list display, labelling it with the connector's display name and a
 * location of Project or Repository, depending on whether it is shared.
 */
using Morph.CSContracts.DataConnectors;

namespace Morph.Capabilities.UseDataConnector;

class UseDataConnectorListItem
{
  public const string LocationProject = "Project";
  public const string LocationRepository = "Repository";

  public UseDataConnectorListItem(DataConnectorBase dataConnector, bool isShared)
  {
    DataConnector = dataConnector;
    TypeName = dataConnector.DisplayName;
    Location = isShared ? LocationRepository : LocationProject;
  }

  public DataConnectorBase DataConnector { get; private set; }
  public string            TypeName      { get; set; } = string.Empty;
  public string            Location      { get; set; } = string.Empty;
  public string            Name          => DataConnector.Name;
  /// <summary>
  /// Derived from Location on every read, so changing Location through its public setter changes
  /// IsShared. Any text other than "Repository" reads as not shared.
  /// </summary>
  public bool              IsShared      => Location == LocationRepository;
}
