/*
 * An event source that identifies a catalog item by Guid and result type. It is not an
 * UnknownEventSource, so IsIncomplete treats any instance of it as complete.
 */
using System;
using Morph.CSContracts.Catalog;

namespace Morph.CSContracts.Computations;

public class CatalogEventSource : ComputationItemEventSource
{
	private Guid catalogItemId;

	private CatalogResultType catalogItemResultType;

	public Guid CatalogItemId
	{
		get
		{
			return catalogItemId;
		}
		set
		{
			catalogItemId = value;
		}
	}

	public CatalogResultType CatalogItemResultType
	{
		get
		{
			return catalogItemResultType;
		}
		set
		{
			catalogItemResultType = value;
		}
	}
}
