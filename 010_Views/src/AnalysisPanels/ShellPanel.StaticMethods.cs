/*
 * Looks up catalog items by id through CatalogService and hands each one to an opener or loader,
 * choosing it by whether the item is computed and by its result type. Every call passes the main
 * window from AppContext as the owner. The async methods are async void, so they return to their
 * caller before the lookup finishes. When the lookup yields null, nothing is opened. A separate
 * helper picks a drop caption and image for a single dragged file, based on its resolved
 * extension.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Morph;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FSContracts;

namespace AnalysisPanels
{
    internal sealed partial class ShellPanel
    {
        /// <summary>
        /// The order of the checks matters: IsComputed is tested before ResultType, so a computed
        /// item of any result type goes to ComputationOpener with the URI parameters. A result type
        /// that matches no branch leads to no action at all.
        /// </summary>
        public static async void RunWithParametersAsync(Guid id, KeyValuePair<string, string>[] uriParameters)
        {
            CatalogItem computed = await CatalogService.GetCatalogItemAsync(id, true, true, true, false, AppContext.GetMainWindow());
            if (computed == null)
                return;

            if (computed.IsComputed)
                ComputationOpener.Open(computed, null, true, string.Empty, uriParameters, null, AppContext.GetMainWindow());
            else if (HelperUtil.IsOneOf(computed.ResultType, CatalogResultType.Connector, CatalogResultType.ConnectorGroup))
                AssetFilterOpener.Open(computed, true, uriParameters, AppContext.GetMainWindow());
            else if (computed.ResultType == CatalogResultType.Dataset)
                AppContext.GetMainWindow().ExplorerAppControl.ShowCatalogItem(computed, null, null);
            else if (computed.ResultType == CatalogResultType.Project)
                ItemOpener.Open(computed, true, AppContext.GetMainWindow());
            else if (computed.ResultType == CatalogResultType.Link)
                await CatalogService.OpenExternalAsync(computed, AppContext.GetMainWindow());
            else if (computed.ResultType == CatalogResultType.File)
            {
                // Switches the main window into file manager mode before its file manager control
                // is asked to open the item.
                AppContext.GetMainWindow().AppMode = AppMode.FileManager;
                await AppContext.GetMainWindow().FileManagerAppControl.OpenItemAsync(computed);
            }
        }

        public static async void OpenCatalogItemAsync(Guid id)
        {
            // Unlike RunWithParametersAsync, this passes false as the fourth lookup flag. It
            // dispatches on IHasAssetFilters rather than on result type, and anything that is
            // neither computed nor filterable falls through to ItemOpener.
            var computed = await CatalogService.GetCatalogItemAsync(id, true, true, false, false, AppContext.GetMainWindow());
            if (computed != null)
            {
                if (computed.IsComputed)
                    ComputationOpener.Open(computed, null, false, string.Empty, null, null, AppContext.GetMainWindow());
                else if (computed is IHasAssetFilters)
                    AssetFilterOpener.Open(computed, false, null, AppContext.GetMainWindow());
                else
                    ItemOpener.Open(computed, false, AppContext.GetMainWindow());
            }
        }

        public static void CreateCatalogItem(CatalogResultType resultType, Guid? parentId)
        {
            // Connector and connector group items can be created only while the server repository
            // is in use; otherwise a localized message is shown and no item is built.
            if (HelperUtil.IsOneOf(resultType, CatalogResultType.Connector, CatalogResultType.ConnectorGroup) && !DataConnectorRepositoryManager.UseServerRepository)
            {
                MessageBoxHelper.Show(StringResources.GetString(931095820), AppContext.GetMainWindow());
                return;
            }

            // ParentId may be null. The catalog service initializes the new item before the opener
            // receives it.
            var item = new CatalogItem(resultType) { ParentId = parentId };
            CatalogService.InitializeNewItem(item);
            CatalogOpener.Open(item, false, null, null, AppContext.GetMainWindow());
        }

        public static void OpenCatalogItem(CatalogItem item)
        {
            CatalogOpener.Open(item, false, null, null, AppContext.GetMainWindow());
        }

        public static async void OpenItemByIdAsync(Guid id)
        {
            var item = await CatalogService.GetCatalogItemAsync(id, true, true, true, false, AppContext.GetMainWindow());
            if (item == null)
                return;

            // Only the Connector type is checked here, so a connector group passes straight
            // through to CatalogOpener.
            if (item.ResultType == CatalogResultType.Connector && !DataConnectorRepositoryManager.UseServerRepository)
            {
                MessageBoxHelper.Show(StringResources.GetString(931095134), AppContext.GetMainWindow());
                return;
            }

            CatalogOpener.Open(item, false, null, null, AppContext.GetMainWindow());
        }

        public static async void OpenAnalysisAsync(Guid id, Dataset dataset, AnalysisView analysisView)
        {
            var item = await CatalogService.GetCatalogItemAsync(id, true, true, true, false, AppContext.GetMainWindow());
            if (item != null)
            {
                // Passing true together with the dataset and view lets the opener show that
                // analysis, whereas OpenItemByIdAsync passes false and nulls.
                CatalogOpener.Open(item, true, dataset, analysisView, AppContext.GetMainWindow());
            }
        }

        public static async void OpenItemAsync(Guid id)
        {
            // Uses its own flag combination (second false, fourth and fifth true) and hands the
            // item to ItemLoader instead of to an opener.
            var item = await CatalogService.GetCatalogItemAsync(id, true, false, true, true, AppContext.GetMainWindow());
            if (item != null)
            {
                ItemLoader.Load(item, AppContext.GetMainWindow());
            }
        }

        public static void OpenServerProject(CatalogItem ci)
        {
            // Only an item whose Result is a ComputedResultBase has a project path to open; any
            // other item is ignored without a message.
            var shar = ci.Result as ComputedResultBase;
            if (shar != null)
                AppContext.GetMainWindow().WorkflowAppControl.OpenProjectFromServer(shar.ProjectPath);
        }

        public static void GetDropDescription(string[] paths, out string description, out ImageSource image)
        {
            // Both outputs start empty so callers get a defined result for null input, for several
            // paths, or for an unrecognized extension.
            description = string.Empty;
            image = null;

            // Only evaluate this if it is a single file.
            if (paths != null && paths.Length == 1)
            {
                // The shortcut is resolved first, so a link is classified by its target's
                // extension. The extension is lowercased before being compared with the two
                // resource strings, and both matches use the same image resource.
                var ext = FileSystemUtil.SafeGetExtension(ShortcutHelper.ResolveShortcut(paths[0])).ToLower();
                if (ext == StringResources.GetString(930955953))
                {
                    description = Localizer.Localize("Title.OpenFile");
                    image = ImageLoader.LoadImage(StringResources.GetString(931095736));
                }
                else if (ext == StringResources.GetString(930981786))
                {
                    description = Localizer.Localize("Title.OpenProject");
                    image = ImageLoader.LoadImage(StringResources.GetString(931095736));
                }
            }
        }
    }
}
