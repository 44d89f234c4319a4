/*
 * Issue attachment kinds; CatalogAsset, being 0, is this enum's default value.
 */
namespace Morph.AgentContracts.RPCModels.CatalogOperations {
	public enum IssueAttachmentTypeDto {
		CatalogAsset = 0,
		File = 1,
		Folder = 2,
		WebLink = 3,
		ServerTask = 4
	}
}
