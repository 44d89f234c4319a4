/*
 * Immutable record pairing a column name with its OData export type.
 */
using Morph.CSContracts;

namespace Morph.Server.BusinessLogic.Services.OData;

public record ODataColumnInfo(
    string Name,
    ODataExportType Type
);
