/*
 * Edits an asset action by copying the action's stored asset fields into the control, letting the
 * user pick a catalog asset, fetching that asset's path, result type and parameter definitions
 * from the server, and writing the edited values back on Apply. BeforeShowProperties has to run
 * before ShowPropertiesOverride, because the latter reads AssetId. UpdateAssetData fills the
 * shared _parameters field, which ShowPropertiesOverride and PickAsset then pass to the parameter
 * editor. Each update cancels the previous one through _cts, and Dispose cancels any fetch still
 * running.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Exceptions;
using Morph.Wpf.Common.Utils;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Views;

namespace Morph.Actions
{
	/// <summary>
	/// Interaction logic for AssetActionControl.xaml
	/// </summary>
	internal partial class AssetActionControl : ActionEditorBase
	{
		/// <summary>
		/// Parameter definitions from the last fetch. They are reset to null at the start of each
		/// update and stay null when the result type is not computed or the fetch fails.
		/// </summary>
		private ParameterBase[] _parameters;
		/// <summary>
		/// Token source for the current server fetch. It is replaced on each UpdateAssetData call
		/// after the previous one is cancelled, so only the latest fetch keeps running.
		/// </summary>
		private CancellationTokenSource _cts;
		/// <summary>
		/// Milliseconds to wait before the progress indicator appears, so short fetches show none.
		/// </summary>
		private const int ProgressDelay = 300;

		public string AssetName { get; set; } = string.Empty;
		public string AssetIconName { get; set; } = string.Empty;
		public string AssetDescription { get; set; } = string.Empty;

		/// <summary>
		/// Result types offered by the picker dialog, copied into a new list each time the picker
		/// opens.
		/// </summary>
		public static CatalogResultType[] AllowedResultTypes =
		{
			CatalogResultType.Query,
			CatalogResultType.Chart,
			CatalogResultType.Card,
			CatalogResultType.Html,
			CatalogResultType.Pdf,
			CatalogResultType.Unknown
		};

		public AssetActionControl()
		{
			InitializeComponent();
		}

		public AssetAction CastedAction => (AssetAction)Action;

		public override void BeforeShowProperties()
		{
			AssetId = CastedAction.AssetId;
			AssetPath = CastedAction.AssetPath;
			AssetName = CastedAction.AssetName;
			AssetIconName = CastedAction.AssetIconName;
			AssetDescription = CastedAction.AssetDescription;
			AssetResultType = CastedAction.AssetResultType;
		}

		/// <summary>
		/// When an asset is set, both its info and its parameters are refreshed. On success the
		/// stored parameters are loaded against the fresh definitions; on failure they are loaded
		/// alone, so the saved values stay editable.
		/// </summary>
		public override async void ShowPropertiesOverride()
		{
			ctlAssetParameters.SetDataset(Action.FirstInput);
			if (AssetId != null)
			{
				if (await UpdateAssetData(true, true))
				{
					Container?.ShowActionInfo();
					// Cloned so that editing does not change the action's own collection before
					// Apply.
					ctlAssetParameters.LoadWithDefinitions(CastedAction.AssetParameters.Clone(), _parameters);
				}
				else
					ctlAssetParameters.LoadParameters(CastedAction.AssetParameters.Clone());
			}
			Container.Resize();
		}

		public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
		{
			// Only the id and the parameters are reported as changes, with parameters compared
			// element by element using AssetParameterComparer.
			if (AssetId != CastedAction.AssetId)
				propertyChanges.AddItem(nameof(CastedAction.AssetId), CastedAction.AssetId, AssetId);
			if (!AssetParameters.SequenceEqual(CastedAction.AssetParameters, new AssetParameterComparer()))
				propertyChanges.AddItem(nameof(CastedAction.AssetParameters), CastedAction.AssetParameters, AssetParameters);
		}

		public override void Apply()
		{
			CastedAction.AssetPath = AssetPath;
			CastedAction.AssetId = AssetId;
			CastedAction.AssetName = AssetName;
			CastedAction.AssetIconName = AssetIconName;
			CastedAction.AssetDescription = AssetDescription;
			CastedAction.AssetResultType = AssetResultType;
			CastedAction.AssetParameters = ctlAssetParameters.GetParameters();
		}

		public override void Dispose()
		{
			_cts?.Cancel();
			base.Dispose();
		}

		/// <summary>
		/// Title, Image and MiniHelp each fall back to the base value when the matching asset field
		/// is empty.
		/// </summary>
		public override string Title => !string.IsNullOrEmpty(AssetName) ? AssetName : base.Title;

		public override ImageSource Image => !string.IsNullOrEmpty(AssetIconName) ? ResourceLoader.GetImage("Icons/" + AssetIconName) : base.Image;

		public override string MiniHelp => !string.IsNullOrEmpty(AssetDescription) ? AssetDescription : base.MiniHelp;

		public override string HelpTopic => ActionRegistry.GetActionCategory(Action);

		/// <summary>
		/// Builds the current parameters from the editor on every access.
		/// </summary>
		AssetParameterCollection AssetParameters => ctlAssetParameters.GetParameters();

		private void ctlAssetParameters_ItemRemoved(object sender, System.EventArgs e)
		{
			Container?.Resize();
		}

		private void btnPick_Click(object sender, RoutedEventArgs e)
		{
			PickAsset();
		}

		/// <summary>
		/// Trimmed on read, so spaces around the typed path are never stored.
		/// </summary>
		private string AssetPath
		{
			get { return txtAsset.Text.Trim(); }
			set { txtAsset.Text = value; }
		}

		private System.Guid? AssetId { get; set; }

		public CatalogResultType AssetResultType { get; set; }

		private async void PickAsset()
		{
			var item = CatalogPickerDialog.ShowPicker(AssetPath, AllowedResultTypes.ToList(), Window.GetWindow(this));

			// Closing the picker without a choice, or choosing the asset already selected, leaves
			// everything unchanged.
			if (item == null || (AssetId != null && item.Id == AssetId)) return;

			AssetPath = item.FullPath;
			AssetId = item.Id;
			AssetName = item.Name;
			AssetIconName = item.IconName;
			AssetDescription = item.Description;
			AssetResultType = item.ResultType;

			Container?.ShowActionInfo();

			// Only parameters are refreshed here, because the picked item already supplied the
			// name, path and result type.
			var successful = await UpdateAssetData(false, true);

			if (successful)
			{
				// A newly picked asset starts with an empty parameter set laid over its
				// definitions.
				ctlAssetParameters.LoadWithDefinitions(new AssetParameterCollection(), _parameters);
				Container?.Resize();
			}
		}

		/// <returns>
		/// True if the update finished successfully. False if it was skipped, cancelled or failed.
		/// </returns>
		[SuppressMessage("ReSharper", "PossiblyMistakenUseOfCancellationToken")]
		public async Task<bool> UpdateAssetData(bool updateInfo, bool updateParameters)
		{
			// Returns false without touching the UI when no asset is set or neither part is
			// requested.
			if (AssetId == null || (!updateInfo && !updateParameters))
				return false;

			_cts?.Cancel();
			_cts = new CancellationTokenSource();

			lblMessage.SetError(null, null, string.Empty);
			WpfUtil.SetVisibility(false, lblMessage);
			// The indicator appears only if the fetch outlasts ProgressDelay; the callback then
			// resizes the container.
			ctlProgress.ShowAfterDelay("", ProgressDelay, new UIElement[] { ctlAssetParameters }, () =>
			{
				Container?.Resize();
			});

			try
			{
				var serverApiConnection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), _cts.Token);

				if (updateInfo)
				{
					_parameters = null;
					// Refreshing the path and result type first means the parameter step below
					// sees the server's current result type.
					var result = await serverApiConnection.ApiClient.CatalogGetEntity(serverApiConnection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, AssetId.Value, false, false, false, false, _cts.Token);

					if (result.IsOk && result.ResultValue is CatalogItem asset)
					{
						AssetPath = asset.FullPath;
						AssetResultType = asset.ResultType;
					}
					else if (result.IsError)
					{
						// Server errors are rethrown so the catch blocks below show them in
						// lblMessage.
						throw result.ErrorValue;
					}
				}

				if (updateParameters)
				{
					_parameters = null;
					// Parameters are fetched only for computed result types. For any other type
					// _parameters stays null, yet the method still returns true.
					if (CatalogResultBase.IsComputed(AssetResultType))
					{
						var parametersResult = await serverApiConnection.ApiClient.CatalogGetEntityParametersAsync(serverApiConnection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, AssetId.Value, _cts.Token, false);
						if (parametersResult.IsOk)
						{
							_parameters = parametersResult.ResultValue;
						}
						else if (parametersResult.IsError)
						{
							throw parametersResult.ErrorValue;
						}
					}
				}

				// Cancellation by a newer call or by Dispose is caught silently and falls through
				// to return false with no message.
				return true;
			}
			catch (OperationCanceledException) { }
			catch (MorphApiNotFoundException ex)
			{
				lblMessage.SetError(new Exception($"Asset with Path = {AssetPath} was not found in the server.", ex), null, string.Empty);
			}
			catch (Exception ex)
			{
				lblMessage.SetError(ex, null, string.Empty);
			}
			finally
			{
				// The message label is shown only when a catch set an error, while the progress is
				// hidden and the layout resized on every path.
				WpfUtil.SetVisibility(lblMessage.HasMessage(), lblMessage);
				ctlProgress.Hide(true);
				Container?.Resize();
			}

			return false;
		}
	}
}
