/*
 * Hosts a data-connector view that picks a Power BI dataset, adding a label, a pick-button state
 * and a DatasetChanged event around it. The constructor hands the connector view LoadDatasetAsync
 * as its loader and ReloadDataset as its pick action. Loading and picking depend on the assigned
 * DataConnector being authorized, so changing the connector, the can-select callback or the chosen
 * text re-runs UpdateButtonState. Programmatic text changes go through SetTypifiedText, which
 * suppresses DatasetChanged; user selections raise it.
 */
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using static Morph.Global;


namespace Views
{
	/// <summary>
	/// Interaction logic for DatasetControl.xaml
	/// </summary>
	internal sealed partial class DatasetControl : UserControl
	{
		#region Dependency properties

		/// <summary>
		/// Default label is rz.Dataset, and any change re-runs UpdateLabel so the visible label and
		/// the connector view's parameter name follow it.
		/// </summary>
		public static readonly DependencyProperty
		DatasetControlLabelProperty		= DependencyProperty.Register(
											nameof(DatasetControlLabel),
											typeof(string),
											typeof(DatasetControl),
											new FrameworkPropertyMetadata(
															rz.Dataset,
															FrameworkPropertyMetadataOptions.AffectsMeasure,
															(d, e) => ((DatasetControl)d).UpdateLabel()));

		#endregion


		#region Properties

		readonly PowerBiLoader
		_loader	= new PowerBiLoader();

		/// <summary>
		/// Optional callback from the owner; when unset, UpdateButtonState treats it as false and
		/// the pick button stays disabled.
		/// </summary>
		Func<bool> _canSelect;

		public Func<bool>
		GetCanSelect()
		{
			return _canSelect;
		}

		public void
		SetCanSelect(Func<bool> value)
		{
			_canSelect = value;
		}

		/// <summary>
		/// Supplies the string that LoadDatasetAsync passes to the loader as its URL; a null result
		/// stops the load.
		/// </summary>
		Func<string>
		_labelProvider;

		public Func<string>
		GetLabelProvider()
		{
			return _labelProvider;
		}

		public void
		SetLabelProvider(Func<string> value)
		{
			_labelProvider	= value;
		}

		MetaDataset
		_metaDataset;

		public MetaDataset
		GetMetaDataset()
		{
			return _metaDataset;
		}

		public void
		SetMetaDataset(MetaDataset value)
		{
			_metaDataset	= value;
		}

		#endregion


		#region Class members

		PowerBiDataConnector
		PowerBiConnector;

		/// <summary>
		/// True only while SetTypifiedText writes into the connector view, so the selection-changed
		/// handler does not raise DatasetChanged for that write.
		/// </summary>
		bool _ignoreDatasetChangedEvent;

		#endregion


		#region Constructor

		public
		DatasetControl()
		{
			InitializeComponent();

			dataConnectorView.HideListOption();
			dataConnectorView.SetParameterKind(HelperKind.Pick);
			dataConnectorView.SetDataLoader(LoadDatasetAsync);
			dataConnectorView.SetPickAction(ReloadDataset);
		}

		#endregion


		#region Dependency property backing methods

		/// ------------------------------------------------------------------------------------
		protected override void
		OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// Title and pattern use the label value at initialization time; later label changes
			// reach only labelText and ParameterName through UpdateLabel.
			dataConnectorView.SetTitle(ResourceStrings.ResolveString(548649318) + DatasetControlLabel);

			dataConnectorView.SetPattern(rz.Inbox +
																GetDatasetCaption().ToLower() +
																rn.papXXlpo5otgCdF1o3WZzQ);
		}

		/// ------------------------------------------------------------------------------------
		public void
		UpdateButtonState()
		{
			bool parent	= GetCanSelect()?.Invoke() ?? false;

			// Because != binds tighter than &, this is WasAuthorized && (callback result & text
			// present). The button is enabled only when all three hold.
			dataConnectorView.SetPickEnabled(
									WasAuthorized && parent & GetTypifiedText() != null);
		}


		/// ------------------------------------------------------------------------------------
		void
		UpdateLabel()
		{
			labelText.Text									= DatasetControlLabel;
			// The parameter name is the label with every occurrence of rn.tg66eSgmK1qsfZB4zkxT6hs
			// removed.
			dataConnectorView.ParameterName		= DatasetControlLabel.Replace(rn.tg66eSgmK1qsfZB4zkxT6hs,
																		string.Empty);
		}

		/// ------------------------------------------------------------------------------------
		public string
		GetSelectedText()
		{
			try
			{
				var v	= dataConnectorView.TypifiedText.GetTextValue(Morph.Global.Module.Parameters, GetMetaDataset(), false);

				// An empty resolved value counts as no selection. The user sees an error naming
				// the label, and the caller gets null, the same result as a thrown exception.
				if (string.IsNullOrEmpty(v))
				{
					MessageDialogs.ShowError(DatasetControlLabel + rx.wxKCgBrGif, this);
					return null;
				}

				return v;
			}
			catch (Exception e)
			{
				MessageDialogs.ShowError(rx.EVc5c7SD570ZPpT4AEBIPOQmlyS + DatasetControlLabel + rx.OosWbsqLTVA59nq1DLXM88Hku6CJd6m8 + e.Message, this);
			}

			return null;
		}

		#endregion


		#region Event handlers

		/// ------------------------------------------------------------------------------------
		void
		OnDatasetSelectionChanged(object _, EventArgs _2)
		{
			if (!_ignoreDatasetChangedEvent)
			{
				UpdateButtonState();
				RaiseDatasetChanged(EventArgs.Empty);
			}
		}

		/// ------------------------------------------------------------------------------------
		public TypifiedText
		GetTypifiedText()
		{
			return dataConnectorView.TypifiedText;
		}

		/// ------------------------------------------------------------------------------------
		public void
		SetTypifiedText(TypifiedText value)
		{
			// The flag is set around the write so the change handler skips DatasetChanged. The
			// button state is then refreshed directly.
			_ignoreDatasetChangedEvent = true;
			dataConnectorView.SetValueWithColumns(value, GetMetaDataset());
			_ignoreDatasetChangedEvent = false;

			UpdateButtonState();
		}

		#endregion


		/// ------------------------------------------------------------------------------------
		public GridLength
		ColumnWidth
		{
			get { return labelColumn.Width; }
			set { labelColumn.Width = value; }
		}

		#region PowerBI Methods
		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Loads the datasets available through the Power BI connector.
		/// </summary>
		public async Task<Tuple<IEnumerable, Exception>>
		LoadDatasetAsync()
		{
			// Returns null rather than an empty result when the connector is missing or not
			// authorized, or when the provider yields no URL.
			if (!WasAuthorized)
			{
				return null;
			}

			string url	= GetLabelProvider()?.Invoke();
			if (url == null)
			{
				return null;
			}

			return await _loader.LoadDatasetsAsync(PowerBiConnector, url, GetDatasetCaption());
		}

		public void
		ReloadDataset()
		{
			// Used as the connector view's pick action; it only cancels the loader's pending
			// dataset work.
			_loader?.CancelDatasets();
		}

		#endregion

		/// ------------------------------------------------------------------------------------
		public PowerBiDataConnector
		DataConnector
		{
			get => PowerBiConnector;

			set
			{
				// Authorization comes from the connector, so the button state is recomputed
				// whenever it is replaced.
				PowerBiConnector						= value;
				UpdateButtonState();
			}
		}

		private bool
		WasAuthorized
		{
			get => PowerBiConnector != null && PowerBiConnector.WasAuthorized;
		}

		public string
		DatasetControlLabel
		{
			get { return (string)GetValue(DatasetControlLabelProperty); }
			set { SetValue(DatasetControlLabelProperty, value); }
		}

		string GetDatasetCaption() =>
			DatasetControlLabel + rx.GyLQWWRUbcTXgNKwQE9nmA;

		/// ------------------------------------------------------------------------------------
		public event EventHandler DatasetChanged;

		protected void
		RaiseDatasetChanged(EventArgs e)
		{
			DatasetChanged?.Invoke(this, e);
		}
	}
}
