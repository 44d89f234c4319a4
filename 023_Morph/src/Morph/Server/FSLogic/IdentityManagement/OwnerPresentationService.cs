using System;
using System.Collections.Generic;
using AuthorizationStateMachines;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Functions.IdentityFunctions.OwnerPresentationServiceModule;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.IdentityManagement;

[Serializable]
[global::Microsoft.FSharp.Core.SealedAttribute]
[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
public sealed partial class OwnerPresentationService : IOwnerPresentationService
{
	internal IUsersQueryService usersQueryService;

	/// <summary>
	/// Fetches all referenced users in one query and packs their views into an OwnerLookup; ids the
	/// query doesn't return stay out of the dictionary, so OwnerLookup.View later reports them as
	/// Missing.
	/// </summary>
	public IOwnerLookup Resolve(IEnumerable<FSharpOption<OwnerRef>> owners)
	{
		Dictionary<UserId, OwnerView> dictionary = new Dictionary<UserId, OwnerView>();
		UserId[] array = ArrayModule.OfSeq(SeqModule.Map<OwnerRef, UserId>(OwnerRefClosures.OwnerRefMapper.Instance, SeqModule.Choose<FSharpOption<OwnerRef>, OwnerRef>(OwnerRefClosures.OwnerOptionFilter.Instance, owners)));
		// When no ids remain, the query is skipped and the lookup starts empty.
		if (array.Length > 0)
		{
			UserAccountEntity[] array2;
			try
			{
				IUsersQueryService usersQueryService = this.usersQueryService;
				// Blocks on the async query, then unwraps each aggregated result in Values to its
				// User entity.
				array2 = global::System.Linq.Enumerable.ToArray(global::System.Linq.Enumerable.Select(usersQueryService.FindManyAggregatedUsers(array).GetAwaiter().GetResult().Values, user => user.User));
			}
			catch (Exception ex)
			{
				// Non-Exception throwables arrive wrapped in RuntimeWrappedException; unwrapping
				// them first lets the type tests below see the real error.
				Exception ex2 = ((ex is global::System.Runtime.CompilerServices.RuntimeWrappedException) ? ((Exception)((global::System.Runtime.CompilerServices.RuntimeWrappedException)(object)ex).WrappedException) : ex);
				Exception ex3 = ex2;
				// Database errors become OwnerLookupUnavailableException, cancellation is rethrown
				// unchanged, and anything else becomes OwnerLookupFailedException, each wrapping
				// the original error.
				if (ex3 is global::System.Data.Common.DbException ex4)
				{
					throw new OwnerLookupUnavailableException(ex4);
				}
				if (!(ex3 is OperationCanceledException))
				{
					throw new OwnerLookupFailedException(ex3);
				}
				throw;
			}
			UserAccountEntity[] array3 = array2;
			foreach (UserAccountEntity userAccountEntity in array3)
			{
				// Indexer assignment, so a user returned twice keeps the last view rather than
				// throwing.
				dictionary[userAccountEntity.UserId] = userAccountEntity.ToOwnerView();
			}
		}
		return new OwnerLookup(dictionary);
	}
}
