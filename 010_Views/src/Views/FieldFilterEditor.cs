/*
 * Lets a user enter an expression for a calculated dataset, evaluates it in the background, and
 * lists the distinct values that one named column takes in the result, optionally narrowed by a
 * substring filter. SetContext must be called first: it stores the table, dataset and column name,
 * builds the grid's columns and starts the first evaluation. Refresh is the single path for work:
 * it cancels anything pending, runs evaluation and projection through Task.Factory.StartNew, then
 * stores the field and values that the grid pulls row by row through GetCellContent. Two
 * cancellation sources are shared by Refresh, the delayed loading panel and ShowError, so a newer
 * run stops older work and a finished run keeps the loading panel hidden. Apply hands the
 * expression to the app services and raises Changed.
 */
#pragma warning disable 1591

namespace Views
{
    internal sealed class FieldFilterEditor : global::System.Windows.Controls.UserControl, global::Views.IFilterHost, global::System.Windows.Markup.IComponentConnector
    {
        private global::Morph.CSContracts.MetaDataset metaDataset;
        private global::Morph.CSContracts.Table table;
        private global::System.String columnName = global::System.String.Empty;
        private global::Morph.FSContracts.ColumnFormat columnFormat;
        /// <summary>
        /// Rows shown by the grid, indexed by row in GetCellContent; stays null until a run
        /// finishes with a matching field.
        /// </summary>
        private global::System.Collections.Generic.IList<global::Morph.FSContracts.Cell> uniqueValues;
        /// <summary>
        /// Field from the last successful run, reused by Refresh(false) so that changing the filter
        /// text does not evaluate the expression again.
        /// </summary>
        private global::Morph.FSContracts.Field field;
        /// <summary>
        /// Cancels the evaluation of the current run; replaced on each Refresh that gets past its
        /// early checks.
        /// </summary>
        private global::System.Threading.CancellationTokenSource workCancellation;
        /// <summary>
        /// Cancels the delayed showing of the loading panel for the current run.
        /// </summary>
        private global::System.Threading.CancellationTokenSource loadingCancellation;
        /// <summary>
        /// Expression of the most recent run that started evaluating; the dje handler for EventArgs
        /// compares against it to skip reevaluating an unchanged expression.
        /// </summary>
        private global::System.String lastExpression;
        private global::System.EventHandler changed;
        internal global::Views.ExpressionTextBox expressionBox; 
        internal global::System.Windows.Controls.Button applyButton; 
        internal global::Views.ClearableTextBox filterTextBox; 
        internal global::System.Windows.Controls.Border resultBorder; 
        internal global::Views.ColumnGrid resultGrid; 
        internal global::Views.TextBlockView loadingPanel; 
        internal global::Views.ThemedImageControl errorPanel; 
        internal global::System.Windows.Controls.TextBlock statusText; 
        private bool contentLoaded;
        /// <summary>
        /// InitializeComponent must come first, because it assigns resultGrid through Connect; only
        /// then can the grid be given GetCellContent as its source of cell text.
        /// </summary>
        public FieldFilterEditor()
        {
            this.InitializeComponent();
            this.resultGrid.SetCellProvider(this.GetCellContent);
        }
        public void SetContext(global::Morph.CSContracts.Table table, global::Morph.CSContracts.MetaDataset metaDataset, global::System.String columnName)
        {
            this.metaDataset = metaDataset;
            this.table = table;
            this.columnName = columnName;
            // Field names are only offered for a calculated dataset; Refresh also refuses to
            // evaluate for any other dataset.
            if (global::Morph.CSContracts.MetaDataset.IsCalculated(this.metaDataset))
            {
                this.expressionBox.SetFieldNames(this.metaDataset.Dataset.FieldNames);
            }
            // SetupColumns must run before Refresh, since it sets columnFormat, which
            // GetCellContent reads for every cell.
            this.SetupColumns();
            this.Refresh(true);
        }
        /// <summary>
        /// Returns text, alignment and two null brushes for one cell. Column 0 shows the value's
        /// ToString with its alignment from ContractsUtil; column 1 exists only for date formats
        /// and shows the same value formatted with columnFormat. Any other column gives empty
        /// left-aligned text. Row is bounded by the count handed to resultGrid.Clear.
        /// </summary>
        private global::System.Tuple<global::System.String, global::System.Windows.TextAlignment, global::System.Windows.Media.Brush, global::System.Windows.Media.Brush> GetCellContent(global::System.Int32 column, global::System.Int32 row)
        {
            global::System.String text = global::System.String.Empty;
            global::System.Windows.TextAlignment alignment = global::System.Windows.TextAlignment.Left;
            if (column == 0)
            {
                text = (this.uniqueValues[row]).ToString();
                alignment = global::Morph.CSContracts.Util.ContractsUtil.GetCellAlignment(this.uniqueValues[row]);
            }
            else
            {
                if (global::Morph.CSContracts.Util.ContractsUtil.IsDateColumnFormat(this.columnFormat))
                {
                    text = global::Morph.CSContracts.Util.ContractsUtil.GetCellText(this.uniqueValues[row], this.columnFormat, null);
                }
            }
            return new global::System.Tuple<global::System.String, global::System.Windows.TextAlignment, global::System.Windows.Media.Brush, global::System.Windows.Media.Brush>(text, alignment, null, null);
        }
        /// <summary>
        /// Rebuilds the grid's columns for the current column name. A date format gets two columns,
        /// 110 and 100 wide, 210 in all; any other format gets one column 220 wide.
        /// </summary>
        private void SetupColumns()
        {
            this.resultGrid.Initialize(true, true);
            this.resultGrid.GetColumns().Clear();
            this.resultGrid.GetColumns().Add(new global::Morph.Controls.DataGrid.DataGridColumn
            {
                Name = StringTable.Lookup(1419665414)
            }
            );
            global::Morph.CSContracts.Column column = this.table.Columns.FindByKey(this.columnName);
            // A column name that the table does not contain is treated as Text, so the grid gets a
            // single column.
            this.columnFormat = (global::System.Object)column != null ? column.Format : global::Morph.FSContracts.ColumnFormat.Text;
            if (global::Morph.CSContracts.Util.ContractsUtil.IsDateColumnFormat(this.columnFormat))
            {
                this.resultGrid.GetColumns().Add(new global::Morph.Controls.DataGrid.DataGridColumn
                {
                    Name = StringTable.Lookup(1419728230), Width = 100
                }
                );
                this.resultGrid.GetColumns()[0].Width = 110;
                return ;
            }
            this.resultGrid.GetColumns()[0].Width = 220;
        }
        /// <summary>
        /// With reevaluate true the expression is run again; with false the stored field is reused
        /// and only the filter text is applied again. Being async void, it catches its own failures
        /// and shows them in the error panel.
        /// </summary>
        private async void Refresh(global::System.Boolean reevaluate)
        {
            this.CancelPending();
            // Stops with an empty grid and a zero count when there is no column name or
            // expression, when a refilter is asked for before any field exists, or when the
            // dataset is not calculated.
            if (global::System.String.IsNullOrEmpty(this.columnName) || global::System.String.IsNullOrEmpty(this.GetExpression()) || (this.field == null && !reevaluate) || !global::Morph.CSContracts.MetaDataset.IsCalculated(this.metaDataset))
            {
                this.resultGrid.Clear(0);
                this.resultGrid.Filter(true);
                this.UpdateStatus(this.resultGrid.GetTotalCount());
                return ;
            }
            this.workCancellation = new global::System.Threading.CancellationTokenSource();
            this.loadingCancellation = new global::System.Threading.CancellationTokenSource();
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.errorPanel);
            this.ShowLoadingAfterDelay(this.loadingCancellation.Token);
            this.resultGrid.Clear(0);
            // The expression, column, filter text and token are captured here so the task body
            // reads no controls.
            global::System.String expression = this.GetExpression();
            global::System.String column = this.columnName;
            global::System.String filterText = this.filterTextBox.Text;
            global::System.Threading.CancellationToken token = this.workCancellation.Token;
            global::System.Threading.CancellationTokenSource loadingCancellation = this.loadingCancellation;
            // When reevaluating, the field starts null so an old field cannot leak into a failed
            // or empty result.
            global::Morph.FSContracts.Field field = reevaluate ? null : this.field;
            global::System.Collections.Generic.IList<global::Morph.FSContracts.Cell> uniqueValues = null;
            this.lastExpression = expression;
            try
            {
                await global::System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (reevaluate)
                    {
                        global::Morph.Engine.EvaluationContext context = new global::Morph.Engine.EvaluationContext(AppServices.GetDefault(), token, false);
                        global::Morph.FSContracts.Field[] fields = global::Morph.Engine.ExpressionFilter.RunWith(expression, context, this.metaDataset.Dataset);
                        // Field is null when no field has the column's name; more than one match
                        // makes SingleOrDefault throw, which reaches the general catch and is
                        // shown as an error.
                        field = global::System.Linq.Enumerable.SingleOrDefault(fields, (global::Morph.FSContracts.Field candidate) => candidate.Name == column);
                    }
                    // A null field skips the projection, so uniqueValues stays null and the grid
                    // shows no rows.
                    if (field != null)
                    {
                        global::Morph.FSContracts.Projection<global::Morph.FSContracts.Cell> projection = new global::Morph.FSContracts.Projection<global::Morph.FSContracts.Cell>(field.GetUniqueValues(token));
                        if (!global::System.String.IsNullOrEmpty(filterText))
                        {
                            // Case-insensitive substring match, done by lowering both sides:
                            // filter "ab" keeps "CAB" but drops "ACB".
                            projection.ApplyFilter((cell => cell.ToString().ToLower().Contains(filterText.ToLower())), token);
                        }
                        else
                        {
                            projection.ClearFilter();
                        }
                        uniqueValues = projection;
                    }
                }
                , token);
            }
            catch (global::System.OperationCanceledException)
            {
                // A cancelled run returns without touching grid or state, leaving them to the
                // newer run.
                return ;
            }
            catch (global::System.AggregateException aggregateException)
            {
                // A cancelled inner exception stays silent; any other inner failure shows its
                // message, and an empty wrapper shows its own.
                if (aggregateException.InnerException != null)
                {
                    if (!(aggregateException.InnerException is global::System.OperationCanceledException))
                    {
                        this.ShowError(aggregateException.InnerException.Message);
                    }
                }
                else
                {
                    this.ShowError(aggregateException.Message);
                }
                return ;
            }
            catch (global::System.Exception exception)
            {
                this.ShowError(exception.Message);
                return ;
            }
            finally
            {
                // Runs on every exit path, so the loading panel cannot appear after the run has
                // ended.
                loadingCancellation.Cancel();
            }
            // A token cancelled after the task completed means a newer Refresh or CancelPending
            // came in meanwhile; these results are dropped so they cannot overwrite its state.
            if (token.IsCancellationRequested)
            {
                return ;
            }
            // Field and values are stored only here, after a run that completed and was not
            // superseded.
            this.field = field;
            this.uniqueValues = uniqueValues;
            if (this.uniqueValues != null)
            {
                // Sets the row count; with null values the grid keeps the zero rows set before the
                // run.
                this.resultGrid.Clear(this.uniqueValues.Count);
            }
            this.resultGrid.Filter(true);
            this.UpdateStatus(this.resultGrid.GetTotalCount());
            this.ShowResult();
            loadingCancellation.Cancel();
        }
        /// <summary>
        /// Waits 50 ms before showing the loading panel; a run finishing sooner cancels the token,
        /// so quick runs never show it and results stay visible.
        /// </summary>
        private async void ShowLoadingAfterDelay(global::System.Threading.CancellationToken token)
        {
            try
            {
                await global::System.Threading.Tasks.Task.Delay(50, token);
                if (!token.IsCancellationRequested)
                {
                    global::Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.loadingPanel);
                    global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.resultBorder, this.statusText);
                }
            }
            catch (global::System.OperationCanceledException)
            {
            }
        }
        private void ShowResult()
        {
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.loadingPanel);
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.resultBorder, this.statusText);
        }
        /// <summary>
        /// Cancels the pending loading panel first so it cannot later cover the error, then hides
        /// results and status.
        /// </summary>
        private void ShowError(global::System.String message)
        {
            this.loadingCancellation?.Cancel();
            this.errorPanel.Message = message;
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.loadingPanel, this.resultBorder, this.statusText);
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.errorPanel);
        }
        /// <summary>
        /// Public so callers can stop work; every Refresh also calls it before starting, so at most
        /// one run is live.
        /// </summary>
        public void CancelPending()
        {
            this.workCancellation?.Cancel();
            this.loadingCancellation?.Cancel();
        }
        private void UpdateStatus(global::System.Int32 count)
        {
            // Status is a looked-up prefix followed by the count formatted with a looked-up format
            // string.
            this.statusText.Text = StringTable.Lookup(1419662684) + count.ToString(StringTable.Lookup(1419662669));
        }
        /// <summary>
        /// A selection change rebuilds the columns and evaluates again.
        /// </summary>
        private void rce(global::System.Object sender, global::System.Windows.Controls.SelectionChangedEventArgs args)
        {
            this.SetupColumns();
            this.Refresh(true);
        }
        /// <summary>
        /// Reevaluates only when the expression differs from the one last run.
        /// </summary>
        private void dje_qLMV5K2YDE2KSFTP3F7GZC529RSKZ5G38ATRG5V3JUJ4H42PEFXJNJE2XF52T6GZAN2EZTPD89J8J2_ejd(global::System.Object sender, global::System.EventArgs args)
        {
            if (this.GetExpression() != this.lastExpression)
            {
                this.Refresh(true);
            }
        }
        /// <summary>
        /// Filter text changes only refilter the stored field, without evaluating again.
        /// </summary>
        private void dje_qCHKSWAEPVER2KPHSPQ3LXCU7V7GHGANBQZ4GM955LGTMFK5DP8GA_ejd(global::System.Object sender, global::System.Windows.Controls.TextChangedEventArgs args)
        {
            this.Refresh(false);
        }
        /// <summary>
        /// Valid only when the expression box passes its not-empty check.
        /// </summary>
        public global::System.Boolean IsValid()
        {
            if (!this.expressionBox.ValidateNotEmpty(StringTable.Lookup(1419640890), false))
            {
                return false;
            }
            return true;
        }
        public global::System.String GetExpression()
        {
            return this.expressionBox.Expression;
        }
        /// <summary>
        /// Passes the expression to the current app services, then notifies Changed subscribers.
        /// </summary>
        public void Apply()
        {
            AppServices.GetCurrent().SetMetaDatasetSuggestEngine(this.GetExpression());
            this.OnChanged();
        }
        /// <summary>
        /// Lock-free add and remove: combine or remove against a snapshot, publish with
        /// CompareExchange, and retry when another thread replaced the delegate in between.
        /// </summary>
        public event global::System.EventHandler Changed
        {
            add
            {
                global::System.EventHandler current = this.changed;
                global::System.EventHandler original;
                do
                {
                    original = current;
                    global::System.EventHandler combined = (global::System.EventHandler)global::System.Delegate.Combine(original, value);
                    current = global::System.Threading.Interlocked.CompareExchange(ref this.changed, combined, original);
                }
                while (current != original);
            }
            remove
            {
                global::System.EventHandler current = this.changed;
                global::System.EventHandler original;
                do
                {
                    original = current;
                    global::System.EventHandler remaining = (global::System.EventHandler)global::System.Delegate.Remove(original, value);
                    current = global::System.Threading.Interlocked.CompareExchange(ref this.changed, remaining, original);
                }
                while (current != original);
            }
        }
        /// <summary>
        /// Raises Changed with this control as sender; does nothing when no one subscribed.
        /// </summary>
        protected void OnChanged()
        {
            this.changed?.Invoke(this, global::System.EventArgs.Empty);
        }
        /// <summary>
        /// The contentLoaded flag makes markup load once; LoadComponent then calls Connect for each
        /// connected element.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return ;
            }
            this.contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri(StringTable.Lookup(1419728248), global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        /// <summary>
        /// Binds a handler named in markup to a method of this instance by name.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal global::System.Delegate CreateHandler(global::System.Type delegateType, global::System.String handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        /// <summary>
        /// Maps each connection id to a field or event wiring; ids 2 and 6 hook up clicks instead
        /// of plain assignment.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(global::System.Int32 connectionId, global::System.Object target)
        {
            switch (connectionId)
            {
                case 1:
                this.expressionBox = (global::Views.ExpressionTextBox)target;
                break;
                case 2:
                this.applyButton = (global::System.Windows.Controls.Button)target;
                this.applyButton.Click += new global::System.Windows.RoutedEventHandler((global::System.Object sender, global::System.Windows.RoutedEventArgs args) =>
                {
                    // The apply button forces a full reevaluation even if the expression is
                    // unchanged.
                    this.Refresh(true);
                }
                );
                break;
                case 3:
                this.filterTextBox = (global::Views.ClearableTextBox)target;
                break;
                case 4:
                this.resultBorder = (global::System.Windows.Controls.Border)target;
                break;
                case 5:
                this.resultGrid = (global::Views.ColumnGrid)target;
                break;
                case 6:
                ((global::System.Windows.Controls.MenuItem)target).Click += new global::System.Windows.RoutedEventHandler((global::System.Object sender, global::System.Windows.RoutedEventArgs args) =>
                {
                    // The context menu item copies the result grid to the clipboard.
                    GridCommands.CopyToClipboard(this.resultGrid);
                }
                );
                break;
                case 7:
                this.loadingPanel = (global::Views.TextBlockView)target;
                break;
                case 8:
                this.errorPanel = (global::Views.ThemedImageControl)target;
                break;
                case 9:
                this.statusText = (global::System.Windows.Controls.TextBlock)target;
                break;
                default:
                // An id outside 1 to 9 only marks content as loaded.
                this.contentLoaded = true;
                break;
            }
        }
    }

	#pragma warning restore 1591
}
