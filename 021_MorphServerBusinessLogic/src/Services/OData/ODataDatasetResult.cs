/*
 * Record bundling a display name with field and export-type arrays.
 */
using Morph.CSContracts;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.OData;

public record ODataDatasetResult(
    string DisplayName,
    Field[] Fields,
    ODataExportType[] FieldTypes
);
