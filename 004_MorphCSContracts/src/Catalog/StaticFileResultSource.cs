using System.ComponentModel;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Describes static file result source within the File Catalog item
/// </summary>

public enum StaticFileResultSource
{
	/// <summary>
	/// Server is zero, so an unset source defaults to the hub; Connector means an external file
	/// service.
	/// </summary>
	[Description("TordaNix Hub")]
	Server = 0,

	[Description("External file service")]
	Connector = 1,

	// The names another version of the catalog client uses for the same two sources.
	[Description("TordaNix Hub")]
	ConnectionString = Server,
	[Description("External file service")]
	ConnectorName = Connector,
	// The name the desktop file manager stores a server location's file or folder under (on the hub).
	[Description("TordaNix Hub")]
	Local = Server
}
