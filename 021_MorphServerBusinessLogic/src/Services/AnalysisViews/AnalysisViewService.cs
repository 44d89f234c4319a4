using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Querybooks.Repository;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// Reads and saves the view state a user built on a dataset, a database query or a
/// querybook query.
/// </summary>
/// <remarks>
/// <para>
/// A save is a patch — the columns, sort order and filters the client edited — applied over
/// the owner's stored document or, when none is stored yet, over the source document the
/// server reads itself.
/// </para>
/// <para>
/// Reading a view needs the permission to open the source; saving one needs the permission
/// to modify it.
/// </para>
/// </remarks>
public class AnalysisViewService : IAnalysisViewService
{
	private readonly ISpaceCatalogServicesOrchestrator _spaceCatalogServicesOrchestrator;
	private readonly IServerFileRetrieverService _serverFileRetrieverService;
	private readonly IResultManagerService _resultManagerService;
	private readonly IAuthorizationService _authorizationService;

	public AnalysisViewService(
		ISpaceCatalogServicesOrchestrator spaceCatalogServicesOrchestrator,
		IServerFileRetrieverService serverFileRetrieverService,
		IResultManagerService resultManagerService,
		IAuthorizationService authorizationService)
	{
		_spaceCatalogServicesOrchestrator = spaceCatalogServicesOrchestrator;
		_serverFileRetrieverService = serverFileRetrieverService;
		_resultManagerService = resultManagerService;
		_authorizationService = authorizationService;
	}

	public async Task<AnalysisViewReadResult> Get(IServerSpace space, AnalysisViewProvenance provenance, InitiatorContext initiator, CancellationToken token)
	{
		var owner = ResolveOwner(space, provenance);

		// An unresolvable provenance yields no view.
		if (owner == null)
		{
			// Not readable, so the caller cannot save either.
			return new AnalysisViewReadResult { AnalysisViewXml = null, CanSave = false };
		}

		// Checked before any document is read, so a denied caller learns nothing of the content.
		await EnsureCanRead(space, owner, initiator, token);

		string? analysisViewXml = owner.StoredAnalysisViewXml;

		if (string.IsNullOrWhiteSpace(analysisViewXml))
		{
			// Nothing stored yet, so fall back to the source document.
			var source = await ReadSourceDocument(space, owner, provenance, initiator, token);

			// A failed source read leaves null here and the reader gets no view rather than an
			// error.
			analysisViewXml = source.SourceXml;
		}

		return new AnalysisViewReadResult
		{
			AnalysisViewXml = string.IsNullOrWhiteSpace(analysisViewXml) ? null : analysisViewXml,
			CanSave = await IsAuthorizedToSave(space, owner, initiator, token),
		};
	}

	public async Task<AnalysisViewReadResult> Save(IServerSpace space, AnalysisViewProvenance provenance, AnalysisViewLayout layout, InitiatorContext initiator, CancellationToken token)
	{
		ArgumentNullException.ThrowIfNull(layout);

		// A save, unlike a read, treats an unresolvable owner as a validation error.
		var owner = ResolveOwner(space, provenance)
			?? throw new DataValidationError(nameof(provenance), "The object this view belongs to no longer exists, or cannot carry a saved view.");

		await EnsureCanSave(space, owner, initiator, token);

		string? mergeBase = owner.StoredAnalysisViewXml;

		if (string.IsNullOrWhiteSpace(mergeBase))
		{
			// Nothing stored yet, so the only source of truth is the run the user is looking at.
			var source = await ReadSourceDocument(space, owner, provenance, initiator, token);

			// Merging over nothing would store a document without the source's content, so the
			// save is refused.
			if (!source.Success)
			{
				throw new DataValidationError(nameof(provenance), "The data this view was built from is no longer available. Reload the data and try again.");
			}

			mergeBase = source.SourceXml;
		}

		var mergedXml = AnalysisViewMerger.Merge(mergeBase, layout);

		// The view goes to the owner only, never back to the source result or file.
		Store(space, owner, mergedXml);

		// Saving already proved the save permission, so no second check is made.
		return new AnalysisViewReadResult { AnalysisViewXml = mergedXml, CanSave = true };
	}

	private AnalysisViewOwner? ResolveOwner(IServerSpace space, AnalysisViewProvenance provenance)
	{
		// Thrown for both reads and saves, so a bad provenance is an error, not an empty view.
		if (provenance == null || !provenance.HasExactlyOneOwner)
		{
			throw new DataValidationError(nameof(provenance), "Exactly one of catalogItemId and queryId must be set.");
		}

		if (provenance.CatalogItemId is { } itemId)
		{
			return ResolveAssetOwner(space, itemId, provenance.SourceResultId);
		}

		// HasExactlyOneOwner guarantees QueryId here, so the throw only fires if that rule
		// changes.
		return ResolveQueryOwner(space, provenance.QueryId ?? throw new InvalidOperationException("QueryId not present"));
	}

	private AnalysisViewOwner? ResolveAssetOwner(IServerSpace space, Guid itemId, string? sourceResultId)
	{
		var item = _spaceCatalogServicesOrchestrator.GetRepository(space).Get(itemId, CatalogRetrievalOptions.ItemWithAnalysisView).entity;

		if (item == null || !CanCarryAnalysisView(item.Type))
		{
			return null;
		}

		// A source result that declares another type of owner was named wrongly by the
		// caller, so the owner is not answered.
		if (!ResultAgreesWithOwner(space, sourceResultId, item.Type))
		{
			return null;
		}

		return new AnalysisViewOwner
		{
			Kind = AnalysisViewOwnerKind.Asset,
			Id = itemId,
			EntityType = item.Type,
			StoredAnalysisViewXml = item.AnalysisViewXML,
		};
	}

	private AnalysisViewOwner? ResolveQueryOwner(IServerSpace space, Guid queryId)
	{
		var repository = _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space);

		if (repository.GetByQueryId(queryId) == null)
		{
			return null;
		}

		return new AnalysisViewOwner
		{
			Kind = AnalysisViewOwnerKind.Query,
			Id = queryId,
			StoredAnalysisViewXml = repository.GetQueryAnalysisView(queryId),
		};
	}

	/// <summary>
	/// The catalog entity types that can carry an analysis view.
	/// </summary>
	private static bool CanCarryAnalysisView(CatalogEntityType type)
	{
		return type is CatalogEntityType.ComputedDataset or CatalogEntityType.StaticDataset or CatalogEntityType.DatabaseQuery;
	}

	/// <summary>
	/// Whether the source result agrees with the resolved owner about what the owner is.
	/// Always true when there is no result or the result declares no entity type.
	/// </summary>
	private bool ResultAgreesWithOwner(IServerSpace space, string? sourceResultId, CatalogEntityType ownerType)
	{
		if (string.IsNullOrEmpty(sourceResultId))
		{
			return true;
		}

		// Missing metadata counts as no declaration, so the result is accepted.
		var declared = _resultManagerService.GetMetadata(sourceResultId, space.NameNormalized)?.CatalogEntityType;

		if (string.IsNullOrEmpty(declared))
		{
			return true;
		}

		// Compares to the enum member's name, case-sensitive, so the declaration must spell it
		// exactly.
		return string.Equals(declared, ownerType.ToString(), StringComparison.Ordinal);
	}

	/// <summary>
	/// Reads the source document from wherever the backend recorded it.
	/// </summary>
	/// <remarks>
	/// A static dataset's document is read from the catalog item's file; every other owner's
	/// is read from the header of the source result. A source that is absent or unreadable is
	/// reported, never substituted by a blank document.
	/// </remarks>
	private async Task<(bool Success, string? SourceXml)> ReadSourceDocument(IServerSpace space, AnalysisViewOwner owner, AnalysisViewProvenance provenance, InitiatorContext initiator, CancellationToken token)
	{
		try
		{
			// Static datasets are read from their own file, so they need no source result.
			if (owner.Kind == AnalysisViewOwnerKind.Asset && owner.EntityType == CatalogEntityType.StaticDataset)
			{
				var xml = await ReadAssetFileDocument(space, owner.Id, initiator, token);

				return (true, xml);
			}

			if (string.IsNullOrEmpty(provenance.SourceResultId))
			{
				return (false, null);
			}

			return await ReadResultDocument(space, provenance.SourceResultId, token);
		}
		catch (Exception ex) when (!(ex is OperationCanceledException && token.IsCancellationRequested))
		{
			// Any read failure, other than a cancelled request, is logged and turned into a failed read.
			Loggers.WebConsole.Warning(ex, "Failed to read the source Analysis View for {Kind} {Id}.", owner.Kind, owner.Id);

			return (false, null);
		}
	}

	private async Task<string> ReadAssetFileDocument(IServerSpace space, Guid itemId, InitiatorContext initiator, CancellationToken token)
	{
		using var retrieval = await _serverFileRetrieverService.GetCatalogItemFile(
			initiator, space, itemId, version: null, result: null, token);

		// The stream may be null, hence the guarded dispose.
		var stream = await retrieval.GetResultStream(token);

		try
		{
			return await AnalysisViewSourceReader.ReadAsync(stream, $"catalog item {itemId}", token);
		}
		finally
		{
			if (stream != null)
			{
				await stream.DisposeAsync();
			}
		}
	}

	/// <returns>
	/// Whether the result exists, and the document read from its header.
	/// </returns>
	private async Task<(bool Success, string? SourceXml)> ReadResultDocument(IServerSpace space, string resultId, CancellationToken token)
	{
		await using var header = await _resultManagerService.OpenResultHeaderAsync(
			resultId, space.NameNormalized, 16 * 1024 * 1024, token);

		if (header == null)
		{
			// A missing result is a failed read, not an empty document.
			return (false, null);
		}

		return (true, await AnalysisViewSourceReader.ReadAsync(header, $"result {resultId}", token));
	}

	private void Store(IServerSpace space, AnalysisViewOwner owner, string analysisViewXml)
	{
		var stored = owner.Kind == AnalysisViewOwnerKind.Asset
			? _spaceCatalogServicesOrchestrator.GetRepository(space).SetItemAnalysisView(owner.Id, analysisViewXml)
			: _spaceCatalogServicesOrchestrator.GetQuerybookRepository(space).SetQueryAnalysisView(owner.Id, analysisViewXml);

		// Neither repository setter reported storing the view.
		if (!stored)
		{
			// The owner existed a moment ago; only a concurrent delete gets here.
			throw new KeyNotFoundException($"{owner.Kind} {owner.Id} was not found");
		}
	}

	private Task EnsureCanRead(IServerSpace space, AnalysisViewOwner owner, InitiatorContext initiator, CancellationToken token)
	{
		return _authorizationService.EnsurePermissionAsync(
			initiator,
			new SpaceResource(space),
			requirements: ReadRequirements(owner),
			message: "Reading analysis views in this space is forbidden",
			cancellationToken: token);
	}

	private Task EnsureCanSave(IServerSpace space, AnalysisViewOwner owner, InitiatorContext initiator, CancellationToken token)
	{
		return _authorizationService.EnsurePermissionAsync(
			initiator,
			new SpaceResource(space),
			requirements: SaveRequirements(owner),
			message: "Saving analysis views in this space is forbidden",
			cancellationToken: token);
	}

	private async Task<bool> IsAuthorizedToSave(IServerSpace space, AnalysisViewOwner owner, InitiatorContext initiator, CancellationToken token)
	{
		return (await _authorizationService.AuthorizeAsync(
			initiator,
			new SpaceResource(space),
			SaveRequirements(owner),
			token)).Succeeded;
	}

	internal static IAuthorizationRequirement[] ReadRequirements(AnalysisViewOwner owner)
	{
		// Assets and querybook queries use separate permission sets, both checked against the
		// whole space.
		return owner.Kind == AnalysisViewOwnerKind.Asset
			? DatasetsOperations.GetSourceCatalogAnalysisView
			: QuerybookOperations.OpenQuerybookAndRunQueries;
	}

	internal static IAuthorizationRequirement[] SaveRequirements(AnalysisViewOwner owner)
	{
		return owner.Kind == AnalysisViewOwnerKind.Asset
			? DatasetsOperations.SaveAnalysisView
			: QuerybookOperations.ModifyAndSaveQuerybook;
	}
}
