/*
 * Holds run-as account entries as a list, each with a token, display name and error text.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
	public sealed class AvailableSpaceRunAsAccountItemDto
	{
		public string RunAsAccountStringToken { get; set; }
		public string DisplayName { get; set; }
		public string Error { get; set; }
	}

	public sealed class AvailableSpaceRunAsAccountsListDto
	{
		/// <summary>
		/// Initialised to an empty list, so a new instance starts with a non-null Values.
		/// </summary>
		public List<AvailableSpaceRunAsAccountItemDto> Values { get; set; } = new List<AvailableSpaceRunAsAccountItemDto>();
	}
}
