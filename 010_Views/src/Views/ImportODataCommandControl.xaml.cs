/*
 * Edits an OData import command: the command's values are loaded into WPF controls when the page
 * is attached, compared against the command to list changes, and written back by OnPageLoaded. An
 * ODataDriver built from the page's connector factory feeds two asynchronous lookups, the entity
 * list behind the name picker and the chosen entity's attributes, each with its own
 * CancellationTokenSource so a newer request cancels the pending one. OnDataChanged reads the
 * shared isLoading flag and attributes list to show, hide or enable panels. OnPageUnloaded must
 * run before LoadAttributes, because it sets up the driver that the loads use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.OData;
using Morph.Wpf.Common.Utils;

namespace Views
{

    /// <summary>
    /// Interaction logic for ImportODataCommandControl.xaml
    /// </summary>
    internal sealed partial class ImportODataEditor : ImportODataPageBase
    {

        #region Fields

        /// <summary>
        /// Null when no connector is available or building the driver failed; both loaders then
        /// return without querying anything.
        /// </summary>
        private ODataDriver dataDriver;

        /// <summary>
        /// Connector from the factory, one of two kinds; OnDataChanged enables the entity picker
        /// only while it is non-null.
        /// </summary>
        private FSharpChoice<MicrosoftODataConnector, WebLocationDataConnector> connector;

        /// <summary>
        /// Token source for the current entity-list request; replaced on each load and cancelled by
        /// the picker's pick action.
        /// </summary>
        private CancellationTokenSource entitiesCancellation;

        /// <summary>
        /// True between ShowLoading and HideLoading; it shows the loading panel and disables the
        /// main tabs.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// Token source for the current attribute request; a new LoadAttributes call cancels it
        /// before starting its own.
        /// </summary>
        private CancellationTokenSource attributesCancellation;

        private EventHandler stateChanged;

        /// <summary>
        /// Sorted attribute names of the current entity, shared by the filter editor and the column
        /// list; starts empty so a refresh before any load still works.
        /// </summary>
        private List<string> attributes = new List<string>();

        #endregion

        #region Constructor

        public ImportODataEditor(ImportODataCommandEntity entity)
            : base(entity)
        {
            this.InitializeComponent();
            // The name input is set up as a pick field whose list comes from LoadEntityList;
            // picking a value cancels any entity-list request still running.
            this.EntityNameInput.HideListOption();
            this.EntityNameInput.SetParameterKind(HelperKind.Pick);
            this.EntityNameInput.SetPattern(ResourceStrings.ResolveString(548568065));
            this.EntityNameInput.SetDataLoader(this.LoadEntityList);
            this.EntityNameInput.SetPickAction(this.CancelEntityListLoad);
        }

        #endregion

        #region Command

        public ImportODataCommandEntity GetCommand()
        {
            return (ImportODataCommandEntity)this.GetImportCommand();
        }

        #endregion

        #region Page attached

        public override async void OnPageAttached()
        {
            this.FilterEditor.FirstInput = this.InputDataset;
            this.FilterEditor.ShowProperties();
            // The column list is only seeded here when the command has saved columns; otherwise
            // OnDataChanged fills it once attributes arrive.
            if (this.GetCommand().AttributeCollections.Count > 0)
            {
                this.AttributeList.Initialize(this.GetCommand().AttributeCollections, this.GetCommand().AttributeCollections, true);
            }
            this.SetEntityName(this.GetCommand().EntityName.Clone());
            this.SetFilters(this.GetCommand().ODataFilters.Clone());
            this.SetImportSelectedColumns(this.GetCommand().ImportSelectedColumns);
            this.SetImportOnlyTopRows(this.GetCommand().ImportOnlyTopRows);
            this.SetTopRowsCount(this.GetCommand().TopRowsCount.Clone());
            // Builds the connector and driver after the controls are filled and before
            // LoadAttributes, which returns empty-handed without a driver.
            this.OnPageUnloaded();
            if (this.GetEntityName() != null)
            {
                await this.LoadAttributes();
            }
            this.OnDataChanged();
        }

        #endregion

        #region Property changes

        public override void ApplyImportContext(NamedItemCollection changes)
        {
            // Each difference between a control and the command is recorded with the command's old
            // value and the control's new value.
            if (this.GetEntityName().Equals(this.GetCommand().EntityName) == false)
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548568100), this.GetCommand().EntityName, this.GetEntityName());
            }
            // SequenceEqual with ODataFilterComparer compares the filters pairwise in order, so a
            // reordered list counts as changed.
            if (!this.GetFilters().SequenceEqual<ODataFilter>(
                    this.GetCommand().ODataFilters, new ODataFilterComparer()))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548565943), (object)this.GetCommand().ODataFilters, (object)this.GetFilters());
            }
            if (CollectionUtil.AreSetsEqual<string>(this.GetCommand().AttributeCollections, this.AttributeList.SelectedItems, null) == false)
            {
                changes.AddItem(ResourceStrings.ResolveString(548610787), (object)this.GetCommand().AttributeCollections, (object)new StringCollection((IEnumerable<string>)this.AttributeList.SelectedItems));
            }
            if (this.GetImportSelectedColumns() != this.GetCommand().ImportSelectedColumns)
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548565924), this.GetCommand().ImportSelectedColumns, this.GetImportSelectedColumns());
            }
            if (this.GetImportOnlyTopRows() != this.GetCommand().ImportOnlyTopRows)
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548565832), this.GetCommand().ImportOnlyTopRows, this.GetImportOnlyTopRows());
            }
            if (this.GetTopRowsCount().Equals(this.GetCommand().TopRowsCount) == false)
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548565872), this.GetCommand().TopRowsCount, this.GetTopRowsCount());
            }
            // The filter editor adds its own property changes after the ones listed above.
            this.FilterEditor.GetPropertyChanges(changes);
        }

        #endregion

        #region Apply

        public override void OnPageLoaded()
        {
            // Writes every control value back to the command; FilterEditor.Apply runs before its
            // Items are read so pending edits are included.
            this.GetCommand().EntityName = this.GetEntityName();
            this.FilterEditor.Apply();
            this.GetCommand().ODataFilters = this.GetFilters();
            this.GetCommand().AttributeCollections = new StringCollection(this.AttributeList.SelectedItems);
            this.GetCommand().ImportSelectedColumns = this.GetImportSelectedColumns();
            this.GetCommand().ImportOnlyTopRows = this.GetImportOnlyTopRows();
            this.GetCommand().TopRowsCount = this.GetTopRowsCount();
        }

        #endregion

        #region Refresh

        public override void OnDataChanged()
        {
            // Each call recomputes all visibility and enabled states from the current fields and
            // control values, so it can be called after any change.
            this.EntityNameInput.SetPickEnabled(this.connector != null);
            WpfUtil.SetVisibility(this.isLoading, this.LoadingPanel);
            // The tabs are usable only once loading has ended and an entity name is set; with no
            // name the NoEntityPanel shows instead.
            WpfUtil.EnableControls(this.isLoading == false && this.GetEntityName().HasValue, this.MainTabs);
            WpfUtil.SetVisibility(this.isLoading == false && this.GetEntityName().HasValue == false, this.NoEntityPanel);
            this.FilterEditor.SetAttributesList(this.attributes);
            if (this.GetImportSelectedColumns())
            {
                // In selected-columns mode the list is rebuilt on every refresh from the loaded
                // attributes. The checked items are kept from the list's current selection.
                this.AttributeList.Initialize(this.attributes, new StringCollection(this.AttributeList.SelectedItems), true);
            }
            WpfUtil.SetVisibility(this.GetImportSelectedColumns(), this.AttributeList);
            WpfUtil.EnableControls(this.GetImportOnlyTopRows(), this.TopRowsInput);
            WpfUtil.SetVisibility(this.GetEntityName().HasValue, this.MainTabs);
            this.GetActionContainer().Resize();
        }

        #endregion

        #region Driver

        public override void OnPageUnloaded()
        {
            try
            {
                // dataDriver is cleared first so a failing factory or driver constructor leaves it
                // null; if the factory itself throws, connector keeps its earlier value.
                this.dataDriver = null;
                this.connector = this.GetConnectorFactory().Invoke();
                if (this.connector != null)
                    this.dataDriver = new ODataDriver(this.connector);
            }
            catch (Exception)
            {
                this.dataDriver = null;
            }
        }

        #endregion

        #region Entity list

        /// <summary>
        /// Returns (names, null) with names sorted on success, (null, error) on failure, and (null,
        /// null) when there is no driver or the request was cancelled.
        /// </summary>
        private async Task<Tuple<IEnumerable, Exception>> LoadEntityList()
        {
            if (this.dataDriver != null)
            {
                try
                {
                    // Cancels any earlier request before creating a new token source, so only the
                    // latest list load can complete.
                    this.CancelEntityListLoad();
                    this.entitiesCancellation = new CancellationTokenSource();
                    List<string> strList = (await this.dataDriver.ImportEntities(this.entitiesCancellation.Token))
                        .OrderBy(name => name).ToList();
                    // An empty or null result is turned into an error so the picker reports it
                    // instead of showing an empty list.
                    if (CollectionUtil.IsListNullOrEmpty((IList)strList))
                        throw new Exception(ResourceStrings.ResolveString(548568164));
                    return new Tuple<IEnumerable, Exception>(strList, null);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    return new Tuple<IEnumerable, Exception>(null, ex);
                }
            }
            return new Tuple<IEnumerable, Exception>(null, null);
        }

        private void CancelEntityListLoad()
        {
            this.entitiesCancellation?.Cancel();
        }

        #endregion

        #region Control values

        private TypifiedText GetEntityName()
        {
            return this.EntityNameInput.TypifiedText;
        }

        private void SetEntityName(TypifiedText value)
        {
            this.EntityNameInput.SetValueWithColumns(value, this.InputDataset);
        }

        private ODataFilterCollection GetFilters()
        {
            return this.FilterEditor.Items;
        }

        private void SetFilters(ODataFilterCollection value)
        {
            // Setting Items to null first means the setter always sees a value different from the
            // one it held when the new collection is assigned.
            this.FilterEditor.Items = null;
            this.FilterEditor.Items = value;
        }

        private bool GetImportSelectedColumns()
        {
            // Index 1 means only the selected columns are imported; any other index counts as all
            // columns.
            return this.ColumnModeSelector.SelectedIndex == 1;
        }

        private void SetImportSelectedColumns(bool value)
        {
            this.ColumnModeSelector.SelectedIndex = value ? 1 : 0;
        }

        private bool GetImportOnlyTopRows()
        {
            return this.TopRowsToggle.IsChecked.Value;
        }

        private void SetImportOnlyTopRows(bool value)
        {
            this.TopRowsToggle.IsChecked = value;
        }

        private TypifiedNumber GetTopRowsCount()
        {
            return this.TopRowsInput.TypifiedNumber;
        }

        private void SetTopRowsCount(TypifiedNumber value)
        {
            this.TopRowsInput.BindTo(value, this.InputDataset);
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Every change of the entity name starts a new attribute load, which cancels the one
        /// before it.
        /// </summary>
        private async void OnEntityNameChanged(object sender, EventArgs e)
        {
            await this.LoadAttributes();
        }

        private void ShowLoading()
        {
            this.isLoading = true;
            this.OnDataChanged();
        }

        private void HideLoading()
        {
            this.isLoading = false;
            this.OnDataChanged();
        }

        private async Task LoadAttributes()
        {
            // With an empty name nothing is loaded and the previous attributes stay in place.
            if (!string.IsNullOrEmpty(this.GetEntityName().Value))
            {
                if (this.attributesCancellation != null)
                    this.attributesCancellation.Cancel();
                this.ShowLoading();
                bool cancelled = false;
                if (this.dataDriver != null)
                {
                    try
                    {
                        // The entered name is resolved to text using the module's parameters and
                        // the input dataset before it is sent to the driver.
                        string controlValue = this.GetEntityName().GetTextValue(
                            this.GetCommand().Action.Module.Parameters, this.InputDataset, false);
                        this.attributesCancellation = new CancellationTokenSource();
                        List<string> strList = (await this.dataDriver.ImportEntityAttributes(controlValue, this.attributesCancellation.Token))
                            .OrderBy(name => name).ToList();
                        if (CollectionUtil.IsListNullOrEmpty((IList)strList))
                            throw new Exception(ResourceStrings.ResolveString(548568164));
                        // On success the filter editor gets the new list at once; on failure the
                        // list is emptied and the following HideLoading refresh passes the empty
                        // list on.
                        this.attributes = strList;
                        this.FilterEditor.SetAttributesList(this.attributes);
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancelled load keeps the loading panel shown, because the request that
                        // cancelled it will hide it when it finishes.
                        cancelled = true;
                    }
                    catch (Exception)
                    {
                        this.attributes = new List<string>();
                    }
                    finally
                    {
                        if (!cancelled)
                            this.HideLoading();
                    }
                }
                // HideLoading also runs when there is no driver, so the loading panel is hidden
                // again once a name is present, unless a newer request has taken over.
                if (!cancelled)
                    this.HideLoading();
            }
        }

        #endregion

        #region Event handlers

        private void OnColumnModeChanged(object sender, StringEventArgs e)
        {
            this.OnDataChanged();
        }

        public void AddStateChanged(EventHandler handler)
        {
            // Handlers are held in a private delegate instead of an event, so subscribers use
            // these methods and RaiseStateChanged invokes them.
            this.stateChanged += handler;
        }

        public void RemoveStateChanged(EventHandler handler)
        {
            this.stateChanged -= handler;
        }

        protected void RaiseStateChanged(EventArgs e)
        {
            this.stateChanged?.Invoke(this, e);
        }

        private void OnFiltersChanged(object sender, EventArgs e)
        {
            // Filter edits are forwarded as state changes with the original event arguments,
            // without refreshing the page.
            this.RaiseStateChanged(e);
        }

        private void OnTopRowsToggleClick(object sender, RoutedEventArgs e)
        {
            // Toggling the top-rows option refreshes the page so the row-count input is enabled or
            // disabled to match.
            this.OnDataChanged();
        }

        #endregion
    }
}
