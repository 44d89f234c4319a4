/*
 * Decides whether a catalog entity points directly at a named connector by reading the connector
 * name out of its result detail. Only some result kinds carry such a name: folders and static
 * files sourced from a connector, Tableau and Power BI assets, and database queries that use a
 * shared connector definition. Every other kind yields no name and never matches.
 */
using System;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages.Scanners;

internal static class CatalogConnectorReferences
{
    /// <summary>
    /// Null entities and entities without a ResultDetail never match. Names are compared ordinally,
    /// so the match is case-sensitive.
    /// </summary>
    public static bool MatchesConnector(CatalogEntity? entity, string connectorName)
    {
        if (entity?.ResultDetail == null)
            return false;

        return string.Equals(
            GetDirectConnectorName(entity.ResultDetail),
            connectorName,
            StringComparison.Ordinal);
    }

    private static string? GetDirectConnectorName(CatalogEntityResult result) =>
        result switch
        {
            CatalogFolderResult folder when folder.FolderSource == CatalogFolderResult.Source.Connector =>
                folder.ConnectorName,
            CatalogStaticServerFileResult staticFile when staticFile.FileSource == CatalogStaticServerFileResult.Source.Connector =>
                staticFile.ConnectorName,
            CatalogTableauAssetResult tableau =>
                tableau.ConnectorName,
            CatalogPowerBiAssetResult powerBi =>
                powerBi.ConnectorName,
            CatalogDatabaseQueryResult database =>
                TryGetSharedDatabaseConnectorName(database),
            _ => null,
        };

    /// <summary>
    /// Parsing the stored query can throw. The error is logged as a warning and treated as no
    /// reference, so one unreadable query does not stop a scan. Inline or empty connector
    /// definitions are ignored, and only shared ones return a name.
    /// </summary>
    private static string? TryGetSharedDatabaseConnectorName(CatalogDatabaseQueryResult database)
    {
        try
        {
            if (database.AsQuery()?.DataConnectorDefinition is { IsEmpty: false } definition
                && definition.IsShared)
            {
                return definition.Name;
            }
        }
        catch (Exception exception)
        {
            Loggers.Connectors.Warning(
                exception,
                "Failed to parse database query while scanning for direct connector references");
        }

        return null;
    }
}
