using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.ProjectServices
{
	/// <summary>
	/// The values are implicit: SingleColumn is 0 and MultipleColumn is 1, so keep this order.
	/// </summary>
	[ProtoContract]
	public enum ColumnSelectorModeDto
	{
		//
		// Summary:
		//     Single column is selected.
		SingleColumn,
		//
		// Summary:
		//     Multiple columns are selected.
		MultipleColumn
	}
}
