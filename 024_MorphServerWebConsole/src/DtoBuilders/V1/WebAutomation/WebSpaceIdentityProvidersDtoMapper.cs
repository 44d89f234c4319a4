/*
 * Translates a web space's identity providers between the gateway's provider array and a DTO that
 * holds one enabled flag per provider kind: Microsoft, Google and email. ToDto folds the array
 * into flags, and ToModel unfolds the flags back into a sequence.
 */
using System;
using System.Collections.Generic;

namespace Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation
{
	using Gateway = Morph.Server.FSLogic.Models.WebTasks;
	using Dto = Morph.Server.Dto.V1.WebAutomation.WebSpaces;

	public static class WebSpaceIdentityProvidersDtoMapper
	{
		public static Dto.IdentityProvidersDto ToDto(Gateway.WebSpaceIdentityProvider[] providers)
		{
			if (providers == null)
			{
				throw new ArgumentNullException(nameof(providers));
			}

			// All three flags start disabled, so a kind absent from the array reads as disabled. A
			// repeated entry just sets its flag again, and an entry matching none of the three
			// kinds is ignored.
			var email = new Dto.IdentityProviderDto {Enabled = false};
			var microsoft = new Dto.IdentityProviderDto {Enabled = false};
			var google = new Dto.IdentityProviderDto {Enabled = false};

			foreach (var provider in providers)
			{
				if (provider.IsMicrosoft)
				{
					microsoft.Enabled = true;
				}
				else if (provider.IsGoogle)
				{
					google.Enabled = true;
				}
				else if (provider.IsEMail)
				{
					email.Enabled = true;
				}
			}

			return new Dto.IdentityProvidersDto {Email = email, Google = google, Microsoft = microsoft};
		}

		/// <summary>
		/// Yields in the fixed order Microsoft, Google, email. Because this is an iterator, even
		/// its null check waits until the sequence is first enumerated.
		/// </summary>
		public static IEnumerable<Gateway.WebSpaceIdentityProvider> ToModel(Dto.IdentityProvidersDto identityProviderDto)
		{
			if (identityProviderDto == null)
			{
				throw new ArgumentNullException(nameof(identityProviderDto));
			}

			if (identityProviderDto.Microsoft.Enabled)
			{
				yield return Gateway.WebSpaceIdentityProvider.Microsoft;
			}

			if (identityProviderDto.Google.Enabled)
			{
				yield return Gateway.WebSpaceIdentityProvider.Google;
			}

			if (identityProviderDto.Email.Enabled)
			{
				yield return Gateway.WebSpaceIdentityProvider.EMail;
			}
		}
	}
}
