/*
 * Lets the user pick a Qlik task from a tree filled through a server connector, with a refresh
 * button beside it. Refresh runs LoadTasks, which fetches all tasks and refills the tree while
 * keeping the stored selection. A selection made in the tree is stored in selectedTask and passed
 * to handlers added through AddSelectedTaskChangedHandler. Loading reports success through
 * TasksLoaded and failures through Error, and unloading the control cancels a fetch still in
 * progress.
 */
namespace Views {
    internal sealed class QlikTaskSelector : System.Windows.Controls.UserControl, System.IDisposable {
        private TaskTreeView taskTree;
        
        private RefreshButton refreshButton;
        
        /// <summary>
        /// A new source is created for each load; Dispose cancels only the latest one and does
        /// nothing before any load has started.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationTokenSource;
        
        private Morph.CSContracts.Commands.QlikTask selectedTask;
        
        private Morph.CSContracts.DataConnectors.QlikServerDataConnector dataConnector;
        
        private event System.EventHandler selectedTaskChanged;
        
        public QlikTaskSelector() {
            System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
            // The tree takes the remaining width in a star column, and the 24-pixel refresh button
            // sits in an auto-sized column to its right.
            Morph.CSContracts.Util.WpfUtil.AddGridColumns(grid, new System.Windows.GridLength[] {
                        new System.Windows.GridLength(1, System.Windows.GridUnitType.Star),
                        System.Windows.GridLength.Auto});
            this.taskTree = new TaskTreeView();
            this.taskTree.Height = 24;
            this.taskTree.dje_qNHB63ZK7S5A7PMFUYWGSZHN8R9UT642JVTW9F5LDLRKFBQEYL2YA_ejd += new System.EventHandler(this.TaskTree_SelectionChanged);
            Morph.CSContracts.Util.WpfUtil.AddToGrid(this.taskTree, grid, 0, 0);
            this.refreshButton = new RefreshButton() {
                    Width = 24,
                    Height = 24,
                    ImageMargin = 2,
                    Focusable = false};
            this.refreshButton.Click += new System.Windows.RoutedEventHandler(this.RefreshButton_Click);
            Morph.CSContracts.Util.WpfUtil.AddToGrid(this.refreshButton, grid, 1, 0);
            this.Content = grid;
            this.Unloaded += new System.Windows.RoutedEventHandler((System.Object sender, System.Windows.RoutedEventArgs args) => {
                
                Dispose();
            });
        }
        
        public Morph.CSContracts.Commands.QlikTask SelectedTask() {
            return this.selectedTask;
        }
        
        /// <summary>
        /// This only stores the task; it neither changes the tree nor raises the change event, but
        /// LoadTasks passes this value to the tree on the next load.
        /// </summary>
        public void SetSelectedTask(Morph.CSContracts.Commands.QlikTask e) {
            this.selectedTask = e;
        }
        
        public Morph.CSContracts.DataConnectors.QlikServerDataConnector DataConnector() {
            return this.dataConnector;
        }
        
        public void SetDataConnector(Morph.CSContracts.DataConnectors.QlikServerDataConnector e) {
            this.dataConnector = e;
        }
        
        public void Dispose() {
            this.cancellationTokenSource?.Cancel();
        }
        
        private void RefreshButton_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.LoadTasks();
        }
        
        private void TaskTree_SelectionChanged(System.Object sender, System.EventArgs e) {
            // The value from the tree's bff call replaces the stored task before listeners are
            // told.
            this.SetSelectedTask(this.taskTree.bff());
            this.RaiseSelectedTaskChanged();
        }
        
        public bool Validate(string e) {
            // A null or empty message is replaced by a looked-up default before the tree
            // validates.
            if ((string.IsNullOrEmpty(e) == true)) {
                e = ResourceStrings.Lookup(1419654918);
            }
            return this.taskTree.bfi(e, null);
        }
        
        public void ClearValidation() {
            this.taskTree.bfj();
        }
        
        public async void LoadTasks() {
            // The selection handler is detached while the tree is refilled, so filling it from
            // code does not overwrite selectedTask or raise the change event. Selections made
            // while the fetch is awaited are not reported either. It is attached again at the end,
            // also when no connector is set.
            this.taskTree.dje_qNHB63ZK7S5A7PMFUYWGSZHN8R9UT642JVTW9F5LDLRKFBQEYL2YA_ejd -= new System.EventHandler(this.TaskTree_SelectionChanged);
            if ((Morph.CSContracts.Commands.QlikTask.IsNullOrEmpty(this.SelectedTask()) == true)) {
                this.taskTree.bet();
            }
            else {
                // While the server is queried, the tree holds a one-item list with the stored
                // task, which is also passed as the second argument. With no stored task, bet is
                // called instead.
                this.taskTree.alb(new System.Collections.Generic.List<Morph.CSContracts.Commands.QlikTask>(new Morph.CSContracts.Commands.QlikTask[] {
                                this.SelectedTask()}), this.SelectedTask());
            }
            if ((this.DataConnector() != null)) {
                try {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    this.refreshButton.ghu();
                    this.cancellationTokenSource = new System.Threading.CancellationTokenSource();
                    System.Collections.Generic.List<Morph.CSContracts.Commands.QlikTask> tasks = await Morph.DataDrivers.Qlik.QlikSenseCommandDriver.Create(this.DataConnector()).GetAllTasksAsync(this.cancellationTokenSource.Token);
                    // The full list replaces the one-item list, with the stored task passed again,
                    // or null when it is null or empty.
                    this.taskTree.alb(tasks, ((Morph.CSContracts.Commands.QlikTask.IsNullOrEmpty(this.SelectedTask()) == true)
                                    ? null
                                    : this.SelectedTask()));
                    this.refreshButton.ghv();
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    // TasksLoaded is raised only when the fetch completes. A cancelled fetch
                    // raises neither TasksLoaded nor Error, because OperationCanceledException is
                    // caught and ignored.
                    this.OnTasksLoaded(System.EventArgs.Empty);
                }
                catch (System.OperationCanceledException ) {
                }
                catch (System.Exception ex) {
                    // The message is prefixed and the failure itself is kept as the inner
                    // exception.
                    this.OnError(new System.Exception((ResourceStrings.Lookup(1419651238) + ex.Message), ex));
                }
                finally {
                    // This runs after success, cancellation and failure alike, so the cursor
                    // override is cleared and ghv is called even when the fetch throws.
                    this.refreshButton.ghv();
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
            this.taskTree.dje_qNHB63ZK7S5A7PMFUYWGSZHN8R9UT642JVTW9F5LDLRKFBQEYL2YA_ejd += new System.EventHandler(this.TaskTree_SelectionChanged);
        }
        
        public void AddSelectedTaskChangedHandler(System.EventHandler e) {
            this.selectedTaskChanged += e;
        }
        
        public void RemoveSelectedTaskChangedHandler(System.EventHandler e) {
            this.selectedTaskChanged -= e;
        }
        
        public event System.EventHandler TasksLoaded;
        
        public event ErrorEventHandler Error;
        
        private void OnSelectedTaskChanged(System.EventArgs e) {
            this.selectedTaskChanged?.Invoke(this, e);
        }
        
        private void RaiseSelectedTaskChanged() {
            this.OnSelectedTaskChanged(System.EventArgs.Empty);
        }
        
        private void OnTasksLoaded(System.EventArgs e) {
            this.TasksLoaded?.Invoke(this, e);
        }
        
        private void OnError(ExceptionEventArgs e) {
            this.Error?.Invoke(this, e);
        }
        
        /// <summary>
        /// The exception is wrapped in ExceptionEventArgs, and nothing happens when no handler is
        /// attached to Error.
        /// </summary>
        private void OnError(System.Exception e) {
            this.OnError(new ExceptionEventArgs(e));
        }
    }
}
