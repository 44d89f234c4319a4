/*
 * A modal dialog edits a charts section: its display name, whether its dataset comes from a
 * catalog item or a dset file path, and which chart names are selected. EditSection creates the
 * window, passes it the section through SetEditedSection, shows it, and returns that same object
 * after OK. LoadFromCommand copies the section into the controls while ignoreChanges suppresses
 * the source selector handler. FillChartNames asks the server for the analysis view of the chosen
 * source and fills the chart selector, passing the section's saved chart names. On OK, the name is
 * validated and FillSectionData writes the control values back into the section.
 */
namespace Editors
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Catalog.Results;
    using System.Threading;
    using Morph.CSContracts.Boards;
    using Morph.CSContracts.Boards.Table;
    using Morph.DataDrivers.MorphServer;
    using Morph.CSContracts.Analysis;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Interaction logic for ChartsSectionPropertiesDialog.xaml
    /// </summary>
    internal sealed partial class ChartsSectionWindow : CommandDialogBase
    {
        /// <summary>
        /// Section being edited. It is assigned by SetEditedSection before loading, read by
        /// LoadFromCommand and FillChartNames, and modified in place by FillSectionData, so the
        /// caller's object changes when OK is pressed.
        /// </summary>
        private ChartsSection _section;
        /// <summary>
        /// True while LoadFromCommand sets controls from code, so SourceSelector_ValueChanged
        /// returns early instead of reacting to those changes.
        /// </summary>
        private bool ignoreChanges = false;
        /// <summary>
        /// Token source of the latest server request. It is replaced for each request and cancelled
        /// by CancelPendingOperations, so starting a new chart lookup cancels the previous one.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// Dset path kept apart from the text box, because the box shows the catalog path while
        /// catalog source is selected; switching back to file source restores this value.
        /// </summary>
        private string _dsetPath = string.Empty;

        public ChartsSectionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Дает результат работы формы
        /// </summary>
        /// <returns>Результат работы формы</returns>
        public ChartsSection GetEditedSection()
        {
            // Returns the instance given to SetEditedSection; after OK its properties hold the
            // dialog's values.
            return _section;
        }

        /// <summary>
        /// Сетит свойства формы
        /// </summary>
        /// <param name="section">Свойства</param>
        public void SetEditedSection(ChartsSection section)
        {
            _section = section;
        }

        protected override ChartsFooter GetErrorLabel()
        {
            return this.contentPanel;
        }

        /// <summary>
        /// Being async void, it returns to its caller at the first await. FillChartNames is not
        /// awaited either, so ignoreChanges is cleared while its server request may still be
        /// pending.
        /// </summary>
        protected override async void LoadFromCommand()
        {
            this.ignoreChanges = true;
            this.SetSectionName(_section.DisplayName);
            this.SetDatasetSource(_section.Source);

            if (this.GetDatasetSource() == ChartsSectionSource.FromCatalog)
            {
                if (_section.CatalogItemId.HasValue)
                {
                    // Item1 is the loaded item, which may be null, and Item2 is the error text
                    // handed to ShowError.
                    var resultCatalogItem = await this.LoadCatalogItemAsync(_section.CatalogItemId.Value);
                    this.catalogItem = resultCatalogItem.Item1;
                    this.ShowError(resultCatalogItem.Item2);
                }
                else
                {
                    this.catalogItem = null;
                    this.ShowError(null);
                }

                // Inside this branch the source is always the catalog, so the box receives the
                // catalog item's full path, or null if no item was loaded.
                this.SetDatasetSourcePath(this.GetDatasetSource() == ChartsSectionSource.FromCatalog
                    ? this.catalogItem?.FullPath
                    : _dsetPath);
            }
            else
            {
                _dsetPath = _section.DsetFilePath;
                this.SetDatasetSourcePath(_dsetPath);
            }

            this.FillChartNames();
            this.UpdateWarnings();
            this.ignoreChanges = false;
        }

        private bool PerformFillSectionProperties()
        {
            // When the name fails validation, OK does nothing and the dialog stays open.
            if (!this.displayNameBox.Validate(Properties.Resources.MsgInvalidSectionName, false, null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Заполняет свойства секции
        /// </summary>
        private void FillSectionData()
        {
            // GetSectionName trims the text, so a name of "  Sales " is stored as "Sales".
            _section.DisplayName = this.GetSectionName();
            _section.Source = this.GetDatasetSource();

            // Only the field for the selected source is written; the other one, CatalogItemId or
            // DsetFilePath, keeps its previous value.
            if (this.GetDatasetSource() == ChartsSectionSource.FromCatalog)
            {
                _section.CatalogItemId = this.catalogItem?.Id;
            }
            else
            {
                _section.DsetFilePath = _dsetPath;
            }

            // A set is built, so duplicate selected names collapse into one.
            _section.ChartNames = this.GetChartNames();
        }

        private void UpdateWarnings()
        {
            this.sourceLabel.Text = this.GetDatasetSource() == ChartsSectionSource.FromCatalog
                ? Properties.Resources.LblCatalogItem
                : Properties.Resources.LblDsetFile;
            // The catalog path can change only through the select button, so the box is read-only
            // then; a dset path may be typed.
            this.dsetPathBox.IsReadOnly = this.GetDatasetSource() == ChartsSectionSource.FromCatalog;
            // The error box is visible only when it holds text.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.errorMessageBox.Text), new UIElement[] { this.errorMessageBox });
        }

        private void SourceSelector_ValueChanged(object sender, StringEventArgs e)
        {
            if (this.ignoreChanges)
            {
                return;
            }

            // Swaps the path box between the catalog path and the remembered dset path, then
            // reloads charts for the new source.
            this.SetDatasetSourcePath(this.GetDatasetSource() == ChartsSectionSource.FromCatalog
                ? this.catalogItem?.FullPath
                : _dsetPath);
            this.UpdateWarnings();
            this.FillChartNames();
        }

        private void TB_DatasetPathSource_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only file mode copies the text into _dsetPath, so the catalog path shown in catalog
            // mode never overwrites it. Typing does not reload charts; that happens on selection
            // or a source change.
            if (this.GetDatasetSource() == ChartsSectionSource.FromSource)
            {
                _dsetPath = this.GetDatasetSourcePath();
            }
        }

        private async void BT_DatasetPathSelect_Click(object sender, RoutedEventArgs e)
        {
            if (this.GetDatasetSource() == ChartsSectionSource.FromCatalog)
            {
                // If the picker returns nothing, or something other than a CatalogItem, the cast
                // yields null and the current item stays.
                CatalogItem? newCatalogItem = CatalogLoader.SelectCatalogItem(this.catalogItem?.FullPath, this).Item2 as CatalogItem;
                if (newCatalogItem != null)
                {
                    this.catalogItem = newCatalogItem;
                    this.SetDatasetSourcePath(this.catalogItem?.FullPath);
                    this.FillChartNames();
                }

                return;
            }

            // The picker's result replaces _dsetPath before the box and the chart list are
            // refreshed.
            _dsetPath = await PathResolver2.SelectDsetFileAsync(_dsetPath, this.dsetPathBox);
            this.SetDatasetSourcePath(_dsetPath);
            this.FillChartNames();
        }

        private void BT_OK_Click(object sender, RoutedEventArgs e)
        {
            if (!this.PerformFillSectionProperties())
            {
                return;
            }
            
            this.FillSectionData();
            this.DialogResult = true;
        }

        private string GetSectionName()
        {
            return this.displayNameBox.Text.Trim();
        }

        private void SetSectionName(string name)
        {
            this.displayNameBox.Text = name;
        }

        private ChartsSectionSource GetDatasetSource()
        {
            // Index 0 means catalog; any other index, including -1 when nothing is selected,
            // counts as file source.
            if (this.sourceSelector.SelectedIndex != 0)
            {
                return ChartsSectionSource.FromSource;
            }

            return ChartsSectionSource.FromCatalog;
        }

        private void SetDatasetSource(ChartsSectionSource source)
        {
            this.sourceSelector.SelectedIndex = source == ChartsSectionSource.FromCatalog ? 0 : 1;
        }

        private string GetDatasetSourcePath()
        {
            return this.dsetPathBox.Text.Trim();
        }

        private void SetDatasetSourcePath(string path)
        {
            this.dsetPathBox.Text = path;
        }

        private HashSet<string> GetChartNames()
        {
            return new HashSet<string>(this.chartNameSelector.SelectedItems);
        }

        protected override void CancelPendingOperations()
        {
            base.CancelPendingOperations();
            // The base cancellation runs first, then the token of the current chart request.
            this._cancellationTokenSource?.Cancel();
        }

        private async Task<Tuple<AnalysisView?, string>> GetChartWithDatasetSource()
        {
            // Returns (null, "") when file source is not active or no path is set; FillChartNames
            // treats that pair as nothing to show.
            if (this.GetDatasetSource() != ChartsSectionSource.FromSource
                || string.IsNullOrEmpty(_dsetPath))
            {
                return new Tuple<AnalysisView?, string>(null, string.Empty);
            }

            try
            {
                // Cancels any earlier request before its token source is replaced.
                this.CancelPendingOperations();
                using var scope = SessionScope.Begin();
                this._cancellationTokenSource = new CancellationTokenSource();
                var pooledSession = await ServerSessionHub.GetInstance()
                    .GetOrOpenSessionAsync(ServerLinkManager.GetMainConnection(),
                        _cancellationTokenSource.Token);
                MorphServerConnection connection = new MorphServerConnection(pooledSession.ApiClient, pooledSession.Session, ServerLinkManager.GetUserName());
                var result = await pooledSession.ApiClient.BoardsGetAnalysisViewForDset(pooledSession.Session, _dsetPath, this._cancellationTokenSource.Token);
                if (result.IsOk)
                {
                    return new Tuple<AnalysisView?, string>(result.ResultValue, string.Empty);
                }
                // A failed result is thrown so the general catch below turns it into its message.
                throw result.ErrorValue;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not reported as an error, so the message is empty.
                return new Tuple<AnalysisView?, string>(null, string.Empty);
            }
            catch (Exception err)
            {
                return new Tuple<AnalysisView?, string>(null, err.Message);
            }
        }

        private async Task<Tuple<AnalysisView?, string>> GetChartsWithCatalogItem()
        {
            if (this.GetDatasetSource() != ChartsSectionSource.FromCatalog
                || this.catalogItem == null)
            {
                return new Tuple<AnalysisView?, string>(null, string.Empty);
            }

            // Only items whose Result is a DatasetResult are looked up; any other type yields an
            // error message without a server call.
            if (!(this.catalogItem.Result is DatasetResult))
            {
                return new Tuple<AnalysisView?, string>(null, Properties.Resources.MsgInvalidCatalogItemType);
            }

            try
            {
                this.CancelPendingOperations();
                // Mirrors GetChartWithDatasetSource, but queries by catalog item id.
                using var scope = SessionScope.Begin();
                this._cancellationTokenSource = new CancellationTokenSource();
                var pooledSession = await ServerSessionHub.GetInstance()
                    .GetOrOpenSessionAsync(ServerLinkManager.GetMainConnection(),
                        _cancellationTokenSource.Token);
                MorphServerConnection connection = new MorphServerConnection(pooledSession.ApiClient, pooledSession.Session, ServerLinkManager.GetUserName());
                var result = await pooledSession.ApiClient.BoardsGetAnalysisViewForCatalogItem(pooledSession.Session, this.catalogItem.Id, this._cancellationTokenSource.Token);
                if (result.IsOk)
                {
                    return new Tuple<AnalysisView?, string>(result.ResultValue, string.Empty);
                }
                throw result.ErrorValue;
            }
            catch(OperationCanceledException) 
            {
                return new Tuple<AnalysisView?, string>(null, string.Empty);
            }
            catch (Exception err)
            {
                return new Tuple<AnalysisView?, string>(null, err.Message);
            }
        }

        /// <summary>
        /// Заполняет список графиков. 
        /// </summary>
        private async void FillChartNames()
        {
            // Exactly one of the two lookups runs, chosen by the current source.
            var chartsOrError = this.GetDatasetSource() == ChartsSectionSource.FromCatalog 
                ? await this.GetChartsWithCatalogItem()
                : await this.GetChartWithDatasetSource();
            
            // Null view with empty message means there is no source to query, so the selector and
            // the error text are cleared.
            if (chartsOrError.Item1 == null && string.IsNullOrEmpty(chartsOrError.Item2))
            {
                this.chartNameSelector.Clear();
                this.errorMessageBox.Text = string.Empty;
            }
            else if (!string.IsNullOrEmpty(chartsOrError.Item2))
            {
                this.errorMessageBox.Text = chartsOrError.Item2;
                // On error, limited mode is set and only the section's saved names are passed,
                // with no list of available charts.
                this.chartNameSelector.LimitedMode = true;
                this.chartNameSelector.Initialize(null, _section.ChartNames, false);
            }
            else
            {
                this.errorMessageBox.Text = string.Empty;
                this.chartNameSelector.LimitedMode = false;
                // Item1 is non-null here: the two earlier branches cover a null view with an empty
                // message and any non-empty message.
                this.chartNameSelector.Initialize(chartsOrError.Item1.ChartNames, _section.ChartNames, false);
            }

            // Refreshes the error box visibility after its text changed.
            this.UpdateWarnings();
        }

        public static ChartsSection? EditSection(ChartsSection? currentSection, Window owner)
        {
            if (currentSection == null)
            {
                // A null section is replaced by a new one, so the same dialog also creates
                // sections.
                currentSection = new ChartsSection();
            }

            ChartsSectionWindow dlg = new ChartsSectionWindow();
            dlg.SetEditedSection(currentSection);
            dlg.Owner = owner;

            // ShowDialog returns a nullable bool; only true, set by BT_OK_Click, returns the
            // section, and closing or cancelling gives null.
            if (dlg.ShowDialog() == true)
            {
                return dlg.GetEditedSection();
            }

            return null;
        }

        public static ChartsSection? EditSection(Window owner)
        {
            // Shortcut for creating a new section.
            return EditSection(null, owner);
        }
    }
}
