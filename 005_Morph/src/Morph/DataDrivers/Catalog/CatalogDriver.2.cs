/*
 * Reads, updates and deletes catalog items on the server through the connection's API client.
 * Update, Delete and Read each reject a null designator, open a connection through
 * connectionFactory and find the item with LookupCatalogItemAsync. They then work only on a
 * concrete CatalogItem. Update merges field names, and optionally descriptions and optional flags,
 * from dataset columns into the item's field list and saves the whole item. Read turns the fields
 * back into a dataset, and Delete removes the item. GetItem is a separate lookup by full name that
 * checks the item's result type.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using static Morph.FSContracts.Cell;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Catalog
{
    public partial class CatalogDriver : Morph.FSContracts.Catalog.ICatalogServiceShim
    {
        /// <summary>
        /// Trailing slashes and backslashes are trimmed before the lookup, so "Folder/Item/" is
        /// sent as "Folder/Item". An API error is rethrown as the exception it carries. Unwanted
        /// parameters do not fail the call; they only add a note to the caller's messages list.
        /// </summary>
        async Task<Morph.CSContracts.Catalog.CatalogItem?> GetItem(IServerConnection connection, string fullName, CatalogResultType[] allowableResultTypes, KeyValuePair<string, string>[]? parameters, List<string> messages, CancellationToken cancellationToken)
        {
            // item retrieval happens through direct API calls
            var result = await connection.ApiClient.CatalogGetEntity(connection.ApiSession, connection.SpaceName, fullName?.TrimEnd(new char[] { '\\', '/' }), cancellationToken);
            if (result.IsError)
                throw result.ErrorValue;

            // we expect a normal, non-synthetic, catalog item
            if (result.ResultValue is not Morph.CSContracts.Catalog.CatalogItem item)
                throw new Exception($"Catalog item '{fullName}' is chattered(included from an external source)");

            // validating the result type
            if (!allowableResultTypes.Contains(item.ResultType))
            {
                // With two allowed types this builds "A or B" from their enum descriptions, giving
                // a message such as "Catalog item is X, expected A or B".
                var allowableResultTypesDescription = string.Join(" or ", allowableResultTypes.Select(a => a.GetEnumDescription()));
                throw new Exception($"Catalog item is {item.ResultType.GetEnumDescription()}, expected {allowableResultTypesDescription}");
            }

            // validating the catalog item
            if (!item.IsComputed && ArrayHelpers.HasItems(parameters))
                messages.Add($"{parameters!.Length} saved input parameters are ignored, they work for transforms only");

            return item;
        }

        /// <summary>
        /// The dataset must have one row per field, with names in columnNameField. The optional
        /// columns are read only when their names are given.
        /// </summary>
        async Task<RetrievalResult> Update(MaterializedAssetDesignator designator, FSharpOption<string> spaceNameOption, Dataset columnedData, string columnNameField, FSharpOption<string> descriptionField, FSharpOption<string> isOptionalField, bool removeUnspecifiedFields, CancellationToken cancellationToken)
        {
            if (designator is null)
            { 
                throw new ArgumentNullException(nameof(designator));
            }

            // connecting to the server
            var connection = await connectionFactory.Invoke(cancellationToken);

            // reading the catalog item
            var item = (
                await LookupCatalogItemAsync(
                    connection,
                    spaceNameOption,
                    designator,
                    true,
                    true,
                    cancellationToken)
                ) as Morph.CSContracts.Catalog.CatalogItem;

            // The "as" cast turns both a missing item and a non-CatalogItem result into null, so
            // both are reported as not existing.
            if (item is null)
                throw new Exception($"'{designator}' does not exist on the server");

            var catalogFields = item.Fields;
            var actualFields = columnedData.GetField(columnNameField);
            // When a column name is None, the array stays null. Every row then gets a null
            // description, or false for isOptional.
            var descriptions = descriptionField.IsNone() ? null : columnedData.GetField(descriptionField.Value);
            var isOptionals = isOptionalField.IsNone() ? null : columnedData.GetField(isOptionalField.Value);

            var updatedFields = new List<(string fieldName, string description, bool isOptional)>();
            // isOptional is true only when the cell is a Boolean holding true. Any other cell
            // type, or a missing column, gives false.
            for (int i = 0; i < columnedData.Length; i++)
                updatedFields.Add((actualFields[i].Content, descriptions?[i].Content, isOptionals?[i] is Morph.FSContracts.Cell.Boolean b && b.Item));

            // When removeUnspecifiedFields is set, existing field names absent from the dataset
            // are dropped. For example, catalog fields A, B, C and dataset rows A, C remove B.
            // ToList evaluates the lazy Except before item.Fields is changed. The ?? covers a null
            // field list or a false flag by using an empty list.
            foreach (var removal in (removeUnspecifiedFields ? catalogFields?.FieldNames?.Except(updatedFields.Select(a => a.fieldName)).ToList() : null) ?? (new List<string>()))
            {
                // Only the first field with the matching name is removed.
                var field = item.Fields!.Where(a => a.FieldName == removal).FirstOrDefault();
                if (field is not null)
                    item.Fields!.Remove(field);
            }

            foreach (var (fieldName, description, isOptional) in updatedFields)
            {
                var field = item.Fields!.Where(a => a.FieldName == fieldName).FirstOrDefault();
                // New fields are always created as String content fields. Existing fields change
                // only for the columns that were supplied, so leaving a column out keeps the
                // stored values.
                if (field is null)
                {
                    field = new Morph.CSContracts.Catalog.Field() { FieldName = fieldName, Description = description, IsOptional = isOptional, DataRole = Morph.CSContracts.Catalog.FieldDataRole.ContentField, DataType = Morph.CSContracts.Catalog.FieldDataType.String };
                    item.Fields!.Add(field);
                }
                else
                {
                    if (descriptionField.IsSome())
                        field.Description = description;

                    if (isOptionalField.IsSome())
                        field.IsOptional = isOptional;
                }
            }

            // The whole item, with its edited field list, is written back in one call.
            var updateItemResult = await connection.ApiClient.CatalogUpdateItem(connection.ApiSession, ResolveSpaceName(connection, spaceNameOption), item, cancellationToken);

            if (updateItemResult.IsError)
                throw new Exception($"Parameters/dataset save failed: {updateItemResult.ErrorValue?.Message}");

            // A successful save returns a transparent result with no messages.
            return RetrievalResult.NewTransparent(Array.Empty<string>());
        }

        /// <summary>
        /// The "silently" flag is passed to the lookup. If the lookup returns nothing, the method
        /// ends without error, because there is nothing to delete.
        /// </summary>
        async Task<RetrievalResult> Delete(MaterializedAssetDesignator designator, FSharpOption<string> spaceNameOption, bool silently, CancellationToken cancellationToken)
        {
            if (designator is null)
            {
                throw new ArgumentNullException(nameof(designator));
            }

            // connecting to the server
            var connection = await connectionFactory.Invoke(cancellationToken);

            // reading the catalog item
            var itemBase =
                await LookupCatalogItemAsync(
                    connection,
                    spaceNameOption,
                    designator,
                    false,
                    silently,
                    cancellationToken);

            if (itemBase is null)
                return RetrievalResult.NewTransparent(Array.Empty<string>());

            // A result that was found but is not a CatalogItem is refused rather than deleted.
            var item = itemBase as Morph.CSContracts.Catalog.CatalogItem;

            if (item is null)
                throw new Exception($"'{designator}' does not exist on the server");

            // Deletion uses the item's Id, not the designator, so the lookup must come first.
            var result = await connection.ApiClient.CatalogDeleteItem(connection.ApiSession, ResolveSpaceName(connection, spaceNameOption), item.Id!, cancellationToken);
            if (result.IsError)
                throw new Exception($"Items deletion failed: {result.ErrorValue?.Message}");

            List<string> messages = new List<string>();
            // A false result means the server deleted nothing. This is reported as a message
            // instead of an error.
            if (!result.ResultValue)
                messages.Add($"'{designator}' does not exist on the server, but that's ok");

            return RetrievalResult.NewTransparent(messages.ToArray());
        }

        async Task<RetrievalResult> Read(MaterializedAssetDesignator designator, FSharpOption<string> spaceNameOption, CancellationToken cancellationToken)
        {
            if (designator is null)
            { 
                throw new ArgumentNullException(nameof(designator));
            }

            var connection = await connectionFactory.Invoke(cancellationToken);

            var item = (await LookupCatalogItemAsync(connection, spaceNameOption, designator, true, true, cancellationToken)) as Morph.CSContracts.Catalog.CatalogItem;

            if (item is null)
                throw new Exception($"Asset '{designator}' does not exist on the server");

            // Each field becomes one row with five columns named after the Field properties.
            // DataType and DataRole are written as their enum names.
            return RetrievalResult.NewDataset(
                new CatalogItemDatasetMapper<Morph.CSContracts.Catalog.Field>(
                    (nameof(Morph.CSContracts.Catalog.Field.FieldName), a => a.FieldName),
                    (nameof(Morph.CSContracts.Catalog.Field.Description), a => a.Description),
                    (nameof(Morph.CSContracts.Catalog.Field.IsOptional), a => a.IsOptional),
                    (nameof(Morph.CSContracts.Catalog.Field.DataType), a => a.DataType.ToString()),
                    (nameof(Morph.CSContracts.Catalog.Field.DataRole), a => a.DataRole.ToString())
                ).Map(item.Fields),
                Array.Empty<string>());
        }
    }
}
