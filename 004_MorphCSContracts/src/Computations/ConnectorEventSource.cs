
/*
 * An event source that names a connector. Any non-null instance counts as complete.
 */
namespace Morph.CSContracts.Computations;

public class ConnectorEventSource : ComputationItemEventSource
{
	private string connectorName;

	public string ConnectorName
	{
		get
		{
			return connectorName;
		}
		set
		{
			connectorName = value;
		}
	}
}
