using System.ComponentModel;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Describes static folder result source within the File Catalog item
/// </summary>
public enum StaticFolderResultSource
{
	/// <summary>
	/// Same values and labels as StaticFileResultSource, so keep the two enums in step.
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
