/*
 * An authentication model with no settings of its own that reports the Microsoft type.
 */
using Morph.WebHook.ApiModels.Extensions;

namespace Morph.WebHook.ApiModels.WebTask
{
	public class MicrosoftAccount : AuthenticationModel
	{		
		protected override AuthenticationType AuthType()
			 => AuthenticationType.Microsoft;
	}
}
