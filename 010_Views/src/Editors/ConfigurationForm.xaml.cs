/*
 * A WPF user control that lets the user pick a table from a Power BI dataset. The host supplies
 * delegates for the cancellation source, the push-dataset flag, the workspace id, the
 * workspace-enabled flag and the dataset name. The control reads them both when it recomputes
 * whether the picker is enabled and when the picker's list is opened. Opening the list loads
 * either push-dataset tables or visible semantic-model tables, sorted by name. User selection
 * changes refresh the enabled state and raise SelectionChanged, but values set through
 * SetTypifiedText do not raise it.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.PowerBi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ConfigurationForm.xaml
    /// </summary>
    internal sealed partial class DatasetPicker : UserControl
    {
        /// <summary>
        /// Host-supplied delegates stay null until their setters run. Callers treat a missing
        /// delegate as false or null rather than failing.
        /// </summary>
        private Func<CancellationTokenSource> GetCurrentTaskCancellationTokenSource;

        private Func<bool> GetIsPushDatasetChecked;
        private Func<string> GetCurrentPowerBiWorkspaceId;
        private Func<bool> GetIsWorkspaceComboBoxEnabled;
        private Func<string> GetCurrentPowerBiPushDatasetTableName;

        private MetaDataset mMetaDataset;
        /// <summary>
        /// True only while SetTypifiedText pushes a value into pickerView, so that a programmatic
        /// change is not reported as a user selection.
        /// </summary>
        private bool mSuppressPushDatasetTableNameDdlSelectionChangedEvent;

        public DatasetPicker() : base()
        {
            this.InitializeComponent();

            pickerView.oeb();
            pickerView.odn(PickMode.Pick);
            pickerView.obl(LocalizedStrings.mal(977429002));
            // Registers the loader that supplies table names when the picker's list is opened.
            pickerView.obn(this.PushDatasetTableNameDdl_OnDropDownOpened);
        }

        /// <summary>
        /// Defaults to true, so the push-dataset loader is used unless the host sets this to false.
        /// </summary>
        public static readonly DependencyProperty IsPushDatasetProperty =
            DependencyProperty.Register(LocalizedStrings.mal(977428985), typeof(bool), typeof(DatasetPicker),
                new PropertyMetadata(true));

        #region External members

        public Func<CancellationTokenSource> GetCancelTokenFactory()
        {
            return GetCurrentTaskCancellationTokenSource;
        }

        public void SetCancelTokenFactory(Func<CancellationTokenSource> d)
        {
            GetCurrentTaskCancellationTokenSource = d;
        }

        public Func<bool> GetCanLoadTablesFactory()
        {
            return GetIsPushDatasetChecked;
        }

        /// <summary>
        /// The delegate stored here is read as the push-dataset-checked flag in UpdatePickerState.
        /// </summary>
        public void SetCanLoadTablesFactory(Func<bool> d)
        {
            GetIsPushDatasetChecked = d;
        }

        public Func<string> GetWorkspaceNameProvider()
        {
            return GetCurrentPowerBiWorkspaceId;
        }

        /// <summary>
        /// The delegate returns a workspace id: null stops loading, and an empty string selects the
        /// personal workspace.
        /// </summary>
        public void SetWorkspaceNameProvider(Func<string> d)
        {
            GetCurrentPowerBiWorkspaceId = d;
        }

        public Func<bool> GetCanLoadDatasetFactory()
        {
            return GetIsWorkspaceComboBoxEnabled;
        }

        public void SetCanLoadDatasetFactory(Func<bool> d)
        {
            GetIsWorkspaceComboBoxEnabled = d;
        }

        public Func<string> GetDatasetNameProvider()
        {
            return GetCurrentPowerBiPushDatasetTableName;
        }

        /// <summary>
        /// The delegate returns the dataset name used for loading; if it returns null, no tables
        /// are loaded.
        /// </summary>
        public void SetDatasetNameProvider(Func<string> d)
        {
            GetCurrentPowerBiPushDatasetTableName = d;
        }

        public MetaDataset GetMetaDataset()
        {
            return mMetaDataset;
        }

        public void SetMetaDataset(MetaDataset d)
        {
            mMetaDataset = d;
        }

        public bool IsPushDataset
        {
            get { return (bool)GetValue(IsPushDatasetProperty); }
            set { SetValue(IsPushDatasetProperty, value); }
        }

        public bool HasSelectedDataset()
        {
            return this.pickerView.ocm(LocalizedStrings.mal(977531082), null);
        }

        public void UpdatePickerState()
        {
            // A missing delegate counts as false, which leaves the picker disabled.
            var isPushDatasetChecked = GetIsPushDatasetChecked?.Invoke() ?? false;
            var isWorkspaceRecordComboBoxEnabled = GetIsWorkspaceComboBoxEnabled?.Invoke() ?? false;

            // The single & operators evaluate all three flags, and && then reads GetTypifiedText
            // only if they are all true. For example, authorized, push unchecked and workspace
            // enabled gives false without reading the text.
            pickerView.ocz(
                this.IsAuthorized() & isPushDatasetChecked & isWorkspaceRecordComboBoxEnabled
                && this.GetTypifiedText() != null
            );
        }

        #endregion
        #region Event Handlers

        private void PushDatasetTableNameDdl_OnSelectionChanged(object sender, EventArgs e)
        {
            if (!mSuppressPushDatasetTableNameDdlSelectionChangedEvent)
            {
                // The enabled state is refreshed before listeners are notified, so handlers see
                // the updated state.
                this.UpdatePickerState();
                RaiseChanged(EventArgs.Empty);
            }
        }

        #endregion
        #region Private implementation

        /// <summary>
        /// Returns null when the connector is unauthorized, when the workspace id or dataset name
        /// is null, on cancellation, or on any other exception. On success it returns the list,
        /// even if the list is empty.
        /// </summary>
        private async Task<List<string>> PushDatasetTableNameDdl_OnDropDownOpened()
        {
            if (this.IsAuthorized() == false)
            {
                return null;
            }

            var workspaceId = GetCurrentPowerBiWorkspaceId?.Invoke();
            if (workspaceId == null)
            {
                return null;
            }

            var datasetName = GetCurrentPowerBiPushDatasetTableName?.Invoke();
            if (datasetName == null)
            {
                return null;
            }

            try
            {
                // A missing or null source makes the loaders fall back to CancellationToken.None,
                // so the request cannot be cancelled.
                var currentTaskCancellationTokenSource = GetCurrentTaskCancellationTokenSource?.Invoke();

                var powerBiUiHelper = new PowerBiUIHelper(mDataConnector);

                // For example, "" maps to WorkspaceId.My, while "abc" maps to
                // NamedWorkspace("abc").
                WorkspaceId vWorkspaceId
                    = string.IsNullOrEmpty(workspaceId) == false
                        ? new WorkspaceId.NamedWorkspace(workspaceId)
                        : WorkspaceId.My;

                // The wait cursor is cleared on every exit path: on success, on cancellation, and
                // in the general catch block.
                Mouse.OverrideCursor = Cursors.Wait;
                List<string> vTableNames = this.IsPushDataset
                    ? await GetTablesListForPushDatasetAsync(powerBiUiHelper, vWorkspaceId,
                        datasetName, currentTaskCancellationTokenSource)
                    : await GetTablesListAsync(powerBiUiHelper, vWorkspaceId,
                        datasetName, currentTaskCancellationTokenSource);

                // A null or empty result shows a message, but the list is still returned to the
                // picker.
                if (CollectionUtil.IsListNullOrEmpty(vTableNames))
                {
                    DialogHelper.msj(LocalizedStrings.mal(977429080), this);
                }
                Mouse.OverrideCursor = null;

                return vTableNames;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is silent; only other exceptions show a message.
                Mouse.OverrideCursor = null;
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                // The localized prefix is followed by the raw exception message.
                DialogHelper.msj(LocalizedStrings.mal(977429055) + exception.Message, this);
            }
            return null;
        }

        private static async Task<List<string>> GetTablesListForPushDatasetAsync(
            PowerBiUIHelper aPowerBiUiHelper, WorkspaceId aWorkspaceId, string aDatasetName,
            CancellationTokenSource aTaskCancellationTokenSource
            )
        {
            var vTables = await aPowerBiUiHelper.GetDatasetTablesListAsync(aWorkspaceId, aDatasetName,
                aTaskCancellationTokenSource?.Token ?? CancellationToken.None);

            // Every table is kept, sorted with the default string comparer.
            return vTables.Select(t => t.Name)
                .OrderBy(t => t)
                .ToList();
        }

        private async Task<List<string>> GetTablesListAsync(
            PowerBiUIHelper aPowerBiUiHelper, WorkspaceId aWorkspaceId, string aDatasetName,
            CancellationTokenSource aTaskCancellationTokenSource
            )
        {
            var vTables = await aPowerBiUiHelper.GeSemanticModelTablesListAsync(aWorkspaceId, aDatasetName,
                aTaskCancellationTokenSource?.Token ?? CancellationToken.None);

            // Hidden semantic-model tables are excluded before sorting.
            return vTables
                .Where(t => t.IsHidden == false)
                .Select(t => t.Name)
                .OrderBy(t => t)
                .ToList();
        }

        public TypifiedText GetTypifiedText()
        {
            return pickerView.TypifiedText;
        }

        public void SetTypifiedText(TypifiedText aPushDatasetTableName)
        {
            // The flag brackets the pickerView update so the selection handler skips it; the
            // stored MetaDataset is passed along with the text.
            mSuppressPushDatasetTableNameDdlSelectionChangedEvent = true;
            pickerView.odw(aPushDatasetTableName, GetMetaDataset());
            mSuppressPushDatasetTableNameDdlSelectionChangedEvent = false;
            // Runs after the flag is cleared, so the enabled state still reflects the new text.
            this.UpdatePickerState();
        }

        public GridLength LeftColumnWidth
        {
            get { return widthColumn.Width; }
            set { widthColumn.Width = value; }
        }

        public PowerBiDataConnector DataConnector
        {
            get { return mDataConnector; }
            // The state is refreshed because IsAuthorized depends on this connector.
            set { mDataConnector = value; this.UpdatePickerState(); }
        }

        #endregion

        #region IsAuthorized

        private PowerBiDataConnector mDataConnector;

        private bool IsAuthorized()
        {
            // A null connector counts as unauthorized, which disables the picker and stops
            // loading.
            return mDataConnector != null && mDataConnector.WasAuthorized;
        }

        #endregion

        #region SelectionChanged

        /// <summary>
        /// The event is private and is exposed only through AddChangedHandler and
        /// RemoveChangedHandler.
        /// </summary>
        private event EventHandler SelectionChanged;

        public void AddChangedHandler(EventHandler d)
        {
            SelectionChanged += d;
        }

        public void RemoveChangedHandler(EventHandler d)
        {
            SelectionChanged -= d;
        }

        protected void RaiseChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        #endregion
    }
}
