/*
 * Issue custom property types; Text, the only member, is 0.
 */
namespace Morph.AgentContracts.RPCModels.CatalogOperations {
	public enum IssueCustomPropertyTypeDto {
		Text = 0
	}
}
