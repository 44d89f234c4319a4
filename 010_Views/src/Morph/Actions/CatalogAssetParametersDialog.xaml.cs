/*
 * Shows a modal editor for the parameters of a catalog asset, loading the parameter definitions
 * from the server once the window has loaded. ShowDialog hands the editor a clone of the caller's
 * collection and returns that clone only when OK passes validation. The Loaded handler starts
 * ShowProperties, which awaits GetAssetParameters and then switches between a progress indicator,
 * the parameter control and an error label. One CancellationTokenSource is shared by the lookup
 * and OnClosing, so closing the window stops a pending request.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    internal partial class CatalogAssetParametersDialog : DialogWindowBase
    {
        /// <summary>
        /// Says how to find the catalog item: either a direct item id, or a text value resolved
        /// from ModuleParameters and MetaDataset in GetAssetParameters.
        /// </summary>
        private CatalogAssetDefinition Asset { get; set; }
        private ParameterCollection ModuleParameters { get; set; }

        /// <summary>
        /// Kept on the parameter control itself, so the editor and this dialog always work on the
        /// same collection object.
        /// </summary>
        private CatalogParameterCollection CatalogParameters
        {
            get { return ctlParameters.CatalogParameters; }
            set { ctlParameters.CatalogParameters = value; }
        }

        private CSContracts.MetaDataset MetaDataset
        {
            get { return ctlParameters.MetaDataset; }
            set { ctlParameters.MetaDataset = value; }
        }

        /// <summary>
        /// Replaced at the start of each lookup and cancelled when the window closes, which ends
        /// any server request still in flight.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        public CatalogAssetParametersDialog()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            _cts?.Cancel();
            base.OnClosing(e);
        }

        /// <summary>
        /// Passes a clone, so edits reach the caller only through the return value; Cancel or
        /// closing the window returns null and leaves the caller's collection untouched.
        /// </summary>
        public static CatalogParameterCollection ShowDialog(CatalogAssetDefinition asset, CatalogParameterCollection catalogParameters, ParameterCollection moduleParameters,
            CSContracts.MetaDataset metaDataset, Window owner = null)
        {
            var dialog = new CatalogAssetParametersDialog()
            {
                Asset = asset, MetaDataset = metaDataset,
                CatalogParameters = catalogParameters.Clone(), ModuleParameters = moduleParameters, Owner = owner
            };

            return dialog.ShowDialog() == true ? dialog.CatalogParameters : null;
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            ctlParameters.SetValueHeaderText(ResourceStrings.GetString(548617303));
            ShowProperties();
        }

        /// <summary>
        /// The progress indicator stays visible until the awaited lookup finishes; the parameter
        /// control and error label are hidden until then.
        /// </summary>
        private async void ShowProperties()
        {
            WpfUtil.SetVisibility(true, ctlProgress);
            WpfUtil.SetVisibility(false, ctlParameters, lblError);

            var result = await GetAssetParameters();

            WpfUtil.SetVisibility(false, ctlProgress);
            WpfUtil.SetVisibility(true, ctlParameters);

            // There are three outcomes: the parameters are shown; an error appears in lblError;
            // or, when both are null (empty text, item not computed, or cancelled), the control is
            // shown with no new parameters.
            if (result.Item1 != null)
            {
                ctlParameters.SetParameters(result.Item1);
            }
            else if (result.Item2 != null)
            {
                WpfUtil.SetVisibility(true, lblError);
                lblError.SetException(result.Item2, null, string.Empty);
            }
        }
        
        private bool Validate()
        {
            if (!ctlParameters.Validate())
            {
                return false;
            }

            return true;
        }

        private bool Apply()
        {
            if (!Validate())
            {
                return false;
            }

            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the window and makes ShowDialog return the
            // edited clone; if validation fails, the dialog stays open.
            if (Apply())
            {
                DialogResult = true;
            }
        }
        
        /// <summary>
        /// Returns (parameters, null) on success, (null, error) on failure, and (null, null) when
        /// there is nothing to load or the request was cancelled.
        /// </summary>
        private async Task<Tuple<ParameterBase[], Exception>> GetAssetParameters()
        {
            try
            {
                // Cancels any earlier lookup, so only the newest request holds the token that
                // OnClosing will cancel.
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                
                var connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), _cts.Token);
                CatalogItem asset;

                if (Asset.Type == CatalogAssetDefinitionType.Id)
                {
                    // A missing id is thrown here and comes back as an error result through the
                    // catch below.
                    if (Asset.ItemId == null) throw new Exception("No catalog item id has been set");

                    var getResult = await connection.ApiClient.CatalogGetEntity(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName,
                            Asset.ItemId.Value, true, false, false, false, _cts.Token);

                    if (getResult.IsError) throw getResult.ErrorValue;

                    asset = getResult.ResultValue as CatalogItem;
                }
                else
                {
                    var text = Asset.GetTextValue(ModuleParameters, MetaDataset);
                    
                    // When no text resolves, there is no item to look up, so the method returns
                    // the empty result without contacting the server.
                    if (string.IsNullOrEmpty(text))
                    {
                        return new Tuple<ParameterBase[], Exception>(null, null);
                    }
                    
                    var getResult = await connection.ApiClient.CatalogGetEntity(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, text, _cts.Token);

                    if (getResult.IsError) throw getResult.ErrorValue;

                    asset = getResult.ResultValue as CatalogItem;
                }

                // The property pattern is false when the lookup result is null or not a
                // CatalogItem, so parameters are fetched only for computed items.
                if (asset is { IsComputed: true })
                {
                    var paramResult = await connection.ApiClient.CatalogGetEntityParametersAsync(
                        connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, asset.Id, _cts.Token, writeErrorLog: false);
                    
                    if (paramResult.IsOk) return new Tuple<ParameterBase[], Exception>(paramResult.ResultValue, null);
                    // A result that is neither ok nor error falls through to the empty result.
                    if (paramResult.IsError) throw paramResult.ErrorValue;
                }

                return new Tuple<ParameterBase[], Exception>(null, null);
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                // Connection failures are replaced with a plain message, so the error label shows
                // that message instead of the raw exception.
                if (exception.IsConnectionFailedException())
                    exception = new Exception("Could not connect to server");
                
                return new Tuple<ParameterBase[], Exception>(null, exception);
            }

            // Reached only after cancellation, for example when the dialog closes mid-request; no
            // error is shown in that case.
            return new Tuple<ParameterBase[], Exception>(null, null);
        }
    }
}
