/*
 * Static helpers for setting up a BigQuery connection, each working from the raw bytes of a
 * private key file. They read the project id from the key's JSON, list the projects the key can
 * reach, and test a key and project pair by reading every schema. Each helper throws
 * ArgumentNullException when the key bytes are null.
 */
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;

using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database.DataReaders;

namespace Morph.DataDrivers.Database.Helpers;

public static class BigQueryConnectorHelpers
{
    /// <summary>
    /// Получить идентификатор проекта (projectId) из содержимого приватного ключа (privateKey).
    /// </summary>
    public static string GetProjectIdFromPrivateKey(byte[] privateKeyContent)
    {
        if (privateKeyContent == null)
            throw new ArgumentNullException(nameof(privateKeyContent));

        // The key bytes are decoded as UTF-8 and parsed as JSON; a failed parse becomes a plain
        // Exception carrying the parser's error text.
        var json = System.Text.Encoding.UTF8.GetString(privateKeyContent);
        FSharpResult<JToken, string> parseResult = Morph.DataServices.JsonHelper.parseJsonDefault(json);
        if (parseResult.IsError)
        {
            throw new Exception(parseResult.ErrorValue);
        }

        // If the parsed object has no project_id property, Value returns null instead of throwing.
        return parseResult.ResultValue.Value<string>("project_id");
    }

    /// <summary>
    /// Получить список проектов (projectId), доступных для указанного приватного ключа (privateKey).
    /// </summary>
    public static async Task<string[]> GetProjectsListAsync(
            byte[] privateKeyContent,
            CancellationToken cancellationToken)
    {
        if (privateKeyContent == null)
            throw new ArgumentNullException(nameof(privateKeyContent));

        var credential = BigQueryDataConnector.GetGoogleCredential(privateKeyContent);
        var projects = await BigQueryMetadataReader.ListProjectsAsync(credential, cancellationToken);

        // Each listed project is a tuple, and only its second item is returned, keeping the order
        // of the listing.
        return Array.ConvertAll(projects, static x => x.Item2);
    }

    /// <summary>
    /// Протестировать соединение по указанному приватному ключу и проекту.
    /// </summary>
    public static async Task TestAsync(
            byte[] privateKeyContent,
            string projectId,
            CancellationToken cancellationToken)
    {
        if (privateKeyContent == null)
            throw new ArgumentNullException(nameof(privateKeyContent));

        // A null or empty project id is rejected before any credential is built.
        if (string.IsNullOrEmpty(projectId))
            throw new ArgumentException("Project ID cannot be empty", nameof(projectId));

        var credential = BigQueryDataConnector.GetGoogleCredential(privateKeyContent);

        // Сканируем все наборы данных, чтобы проверить наличие соединения
        var metadataReader = new BigQueryMetadataReader(credential, projectId, SchemasFilter.CreateEmpty());
        await metadataReader.GetAllSchemasAsync(cancellationToken);
    }
}
