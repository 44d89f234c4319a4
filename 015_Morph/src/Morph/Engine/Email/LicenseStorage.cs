// The licence storage module that stood in ImapSync.cs beside the e-mail code, moved here unchanged.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Network;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using LicenseError = Morph.Engine.Licensing.Types.LicenseError;

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class LicenseStorage
{
	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	internal sealed class StoredLicense
	{
		internal Signing.RestrictionSet Payload;
		internal bool IsActive;
		internal CustomerInfo Customer;
	}
}
