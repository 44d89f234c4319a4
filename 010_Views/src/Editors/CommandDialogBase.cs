/*
 * Provides a base for resizable command dialogs that fill their controls when the window loads and
 * can fetch a catalog entity from the server in the background. The constructor hooks Loaded,
 * whose handler removes the minimize and maximize buttons and then calls the overridable
 * LoadFromCommand. LoadCatalogItemAsync keeps one cancellation source per dialog, cancelling the
 * previous one on each call, and OnClosing cancels whatever is still running. Errors are shown
 * through the footer that a subclass returns from GetErrorLabel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using WpfUtil = Morph.CSContracts.Util.WpfUtil;
using MorphServerConnection = Morph.DataDrivers.MorphServer.MorphServerConnection;
using CatalogItem = Morph.CSContracts.Catalog.CatalogItem;

namespace Editors
{
    internal abstract class CommandDialogBase : DialogWindowBase
    {
        /// <summary>
        /// Cancellation source for the most recent LoadCatalogItemAsync call; each call replaces it
        /// and CancelPendingOperations cancels it.
        /// </summary>
        CancellationTokenSource refreshCatalogTaskTokenSource;
        protected CatalogItem catalogItem;

        #region Constructors

        public CommandDialogBase()
        {
            Loaded += OnLoaded;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing stops the window from being sized by its content, so the resize grip
            // set next can change it freely.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops an in-flight catalog load so it does not complete after the dialog has closed.
            CancelPendingOperations();
            base.OnClosing(e);
        }

        #endregion

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);

            LoadFromCommand();
        }

        #region Other Methods

        protected virtual void LoadFromCommand()
        {
        }

        protected virtual void CancelPendingOperations()
        {
            refreshCatalogTaskTokenSource?.Cancel();
        }

        /// <summary>
        /// Refreshes the catalog item with a new object from the server based on the id provided.
        /// </summary>
        protected async Task<Tuple<CatalogItem, Exception>> LoadCatalogItemAsync(Guid entityId)
        {
            try
            {
                // An earlier load is cancelled first, so only the newest request's token stays
                // live.
                CancelPendingOperations();
                using (SessionScope.Begin())
                {
                    refreshCatalogTaskTokenSource = new CancellationTokenSource();

                    var closeableSession = await ServerSessionHub.GetInstance().GetOrOpenSessionAsync(ServerLinkManager.GetServerInstance(), refreshCatalogTaskTokenSource.Token);
                    var connection = new MorphServerConnection(closeableSession.ApiClient, closeableSession.Session,
                                                                ServerLinkManager.GetDesignerSettings());

                    var refreshEntityResult = await closeableSession.ApiClient.CatalogGetEntity(closeableSession.Session, entityId,
                                    false, false, false, false, refreshCatalogTaskTokenSource.Token);

                    CatalogItem refreshedItem = null;
                    // Success gives (item, null), where item is null if the value is not a
                    // CatalogItem; an error result gives (null, error); a result that is neither
                    // falls through to (null, null).
                    if (refreshEntityResult.IsOk)
                    {
                        refreshedItem = refreshEntityResult.ResultValue as CatalogItem;
                    }
                    else if (refreshEntityResult.IsError)
                    {
                        return new Tuple<CatalogItem, Exception>(null, refreshEntityResult.ErrorValue);
                    }

                    return new Tuple<CatalogItem, Exception>(refreshedItem, null);
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled load, such as one replaced by a newer call or stopped by closing the
                // dialog, returns (null, null) instead of throwing.
                return new Tuple<CatalogItem, Exception>(null, null);
            }
            catch (Exception ex)
            {
                return new Tuple<CatalogItem, Exception>(null, ex);
            }
        }

        /// <summary>
        /// Sets the label given an exception.
        /// </summary>
        /// <param name="ex">The exception used to determine what to set the label as.</param>
        protected void ShowError(Exception ex)
        {
            GetErrorLabel().SetErrorLabel(ex, null);
            // Visibility follows the label's resulting text rather than ex itself, so the footer
            // is hidden whenever SetErrorLabel leaves it empty.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(GetErrorLabel().Text), GetErrorLabel());
        }

        #endregion

        #region Abstract Methods

        protected abstract ChartsFooter GetErrorLabel();

        #endregion
    }
}
