/*
 * Lists the three roles a described column can be given.
 */
using System;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataCatalog
{
	public enum FieldDataRole
	{
		Dimension,
		Metric,
		Attribute
	}
}
