using Morph.WebHook.ApiModels.Extensions;

namespace Morph.WebHook.ApiModels.WebTask
{
	public enum WorkspaceState
	{
		None = 0,
		Active = 1,
		/// <summary>
		/// Deactivated sits at bit 16, well apart from Active, which is 1.
		/// </summary>
		Deactivated = 1 << 16,
	}

	/// <summary>
	/// Used for transfer to a display/user interface. If this is authorised, then can show items relevant for
	/// a given interface. If not authorised, only show the limited fields in this model.
	/// </summary>
	public class WorkspaceDto
	{
		public string Id { get; set; }
		public string Title { get; set; }
		/// <summary>
		/// Slugs are used for URL readable human addresses (ie, /ws-site/tt-controller/) as alternatives for the 
		/// normal explicit IDs.
		/// </summary>
		public string Slug { get; set; }

		public WorkspaceState State { get; set; }

		/// <summary>
		/// Provider and rule arrays hold abstract base types, so each element's concrete subclass
		/// decides its Type.
		/// </summary>
		public AuthenticationModel[] AuthenticationProviders { get; set; }
		public AccessControlModel[] AccessControlRules { get; set; }

		public TextDto Description { get; set; }		
		public SupplementaryUrl[] SupplementaryUrls { get; set; }

		public string Logo { get; set; }
		public string ClientId { get; set; }
	}
}
