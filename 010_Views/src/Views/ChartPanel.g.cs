#pragma warning disable 1591

namespace Views {
    
    
    /// <summary>
    /// ChartPanel
    /// </summary>
    internal sealed partial class ChartPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private ChartView presenter;

        private EditorEventHandler itemSelectedHandler;

        
        #line 174 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
        internal CategoryTree categoryTree;
        
        #line default
        #line hidden

        
        #line 236 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
        internal System.Windows.Controls.Grid LayoutGrid;
        
        #line default
        #line hidden

        
        #line 328 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
        internal SeriesTree seriesTree;
        
        #line default
        #line hidden

        private bool _contentLoaded;

        public ChartPanel() {
            this.InitializeComponent();
        }

        public ChartView GetPresenter() {
            return this.presenter;
        }

        private void SetPresenter(ChartView view) {
            this.presenter = view;
        }

        public void Bind(ChartView view) {
            this.SetPresenter(view);
            this.GetPresenter().SelectionChanged += ((System.EventHandler)((object sender, System.EventArgs args) => {
                if ((this.GetPresenter().GetSelectedObject() is Morph.CSContracts.Charting.Category)) {
                    this.categoryTree.cpp(this.GetPresenter().GetSelectedObject());
                    return;
                }
                if ((this.GetPresenter().GetSelectedObject() is Morph.CSContracts.Charting.Series)) {
                    this.seriesTree.cpp(this.GetPresenter().GetSelectedObject());
                    return;
                }
                this.categoryTree.cpk();
                this.seriesTree.cpk();
                return;
            }));
            this.categoryTree.cph(view);
            this.seriesTree.cph(view);
            this.RefreshTrees();
        }

        public void RefreshTrees() {
            this.categoryTree.cpj();
            foreach (Morph.CSContracts.Charting.Category category in (System.Collections.ObjectModel.Collection<Morph.CSContracts.Charting.Category>)this.GetChart().Categories) {
                if ((string.IsNullOrEmpty(category.ColumnName) == false)) {
                    this.categoryTree.cpi(category.DisplayName, category.DisplayName, null, category, category.IsMissing, ((System.Windows.Controls.ContextMenu)(this.FindResource((object)StringTable.fsk(-891080644)))));
                }
            }
            this.seriesTree.cpj();
            foreach (Morph.CSContracts.Charting.Series series in (System.Collections.ObjectModel.Collection<Morph.CSContracts.Charting.Series>)this.GetChart().Series) {
                this.seriesTree.cpi(series.DisplayName, series.ToString(), new System.Nullable<System.Windows.Media.Color>(series.Color), series, series.IsMissing, ((System.Windows.Controls.ContextMenu)(this.FindResource((object)StringTable.fsk(-891080696)))));
            }
        }

        public Morph.CSContracts.Chart GetChart() {
            return this.GetPresenter().GetChart();
        }

        private void ShowColumnCommands(string columnName) {
            ColumnCommands.nqh(columnName);
        }

        private void categoryTree_ItemSelecting(object sender, CancelableEventArgs args) {
            this.RaiseSelectionChanged(args);
        }

        private void categoryTree_SelectionChanged(object sender, System.EventArgs args) {
            this.GetPresenter().SetSelectedObject(((this.categoryTree.cpm() != default(TreeDragItem)) ? this.categoryTree.cpm().Tag : default(object)));
            this.seriesTree.cpk();
        }

        private void seriesTree_ItemSelecting(object sender, CancelableEventArgs args) {
            this.RaiseSelectionChanged(args);
        }

        private void seriesTree_SelectionChanged(object sender, System.EventArgs args) {
            this.GetPresenter().SetSelectedObject(((this.seriesTree.cpm() != default(TreeDragItem)) ? this.seriesTree.cpm().Tag : default(object)));
            this.categoryTree.cpk();
        }

        private void sortSeriesDescending_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.GetPresenter().SortSeries(((Morph.CSContracts.Charting.Series)(this.seriesTree.cpo())), Morph.CSContracts.SortOrder.Descending);
        }

        private void seriesStyleDefault_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.GetPresenter().SetSeriesStyle(((Morph.CSContracts.Charting.Series)(this.seriesTree.cpo())), Morph.CSContracts.SeriesStyle.Default);
        }

        private void seriesStyleLine_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.GetPresenter().SetSeriesStyle(((Morph.CSContracts.Charting.Series)(this.seriesTree.cpo())), Morph.CSContracts.SeriesStyle.Line);
        }

        private void seriesStyleSpline_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.GetPresenter().SetSeriesStyle(((Morph.CSContracts.Charting.Series)(this.seriesTree.cpo())), Morph.CSContracts.SeriesStyle.Spline);
        }

        private void seriesStyleArea_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.GetPresenter().SetSeriesStyle(((Morph.CSContracts.Charting.Series)(this.seriesTree.cpo())), Morph.CSContracts.SeriesStyle.Area);
        }

        private void seriesColumnCommands_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.ShowColumnCommands(((Morph.CSContracts.Charting.Series)(this.seriesTree.cpo())).ColumnName);
        }

        private void seriesWorkArea_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.GetPresenter().WorkArea.oqk(((Morph.CSContracts.Charting.Series)(this.seriesTree.cpo())));
        }

        private void sortCategoriesAscending_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.GetPresenter().SortCategories(Morph.CSContracts.SortOrder.Ascending);
        }

        private void sortCategoriesDescending_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.GetPresenter().SortCategories(Morph.CSContracts.SortOrder.Descending);
        }

        private void resetSorting_Click(object sender, System.Windows.RoutedEventArgs args) {
            this.GetPresenter().ResetSorting();
        }

        public event EditorEventHandler ItemSelected {
            add {
                EditorEventHandler current = this.itemSelectedHandler;
                EditorEventHandler previous;
                do {
                    previous = current;
                    EditorEventHandler combined = ((EditorEventHandler)(System.Delegate.Combine(previous, value)));
                    current = System.Threading.Interlocked.CompareExchange<EditorEventHandler>(ref this.itemSelectedHandler, combined, previous);
                }
                while ((current != previous));
            }
            remove {
                EditorEventHandler current = this.itemSelectedHandler;
                EditorEventHandler previous;
                do {
                    previous = current;
                    EditorEventHandler remaining = ((EditorEventHandler)(System.Delegate.Remove(previous, value)));
                    current = System.Threading.Interlocked.CompareExchange<EditorEventHandler>(ref this.itemSelectedHandler, remaining, previous);
                }
                while ((current != previous));
            }
        }

        protected void RaiseSelectionChanged(CancelableEventArgs args) {
            EditorEventHandler temp = this.itemSelectedHandler;
            if ((temp != default(EditorEventHandler))) {
                temp(this, args);
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.fsk(-891080514), System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                
                #line 191 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.sortCategoriesAscending_Click);
                
                #line default
                #line hidden
                return;
            case 2:
                
                #line 195 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.sortCategoriesDescending_Click);
                
                #line default
                #line hidden
                return;
            case 3:
                
                #line 203 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(((System.Windows.RoutedEventHandler)((object sender, System.Windows.RoutedEventArgs args) => {
                    this.ShowColumnCommands(((Morph.CSContracts.Charting.Category)(this.categoryTree.cpo())).ColumnName);
                })));
                
                #line default
                #line hidden
                return;
            case 4:
                
                #line 207 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.resetSorting_Click);
                
                #line default
                #line hidden
                return;
            case 5:
                
                #line 227 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
                ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(((System.Windows.RoutedEventHandler)((object sender, System.Windows.RoutedEventArgs args) => {
                    System.Windows.Controls.ContextMenu menu = ((System.Windows.Controls.ContextMenu)(sender));
                    Morph.CSContracts.Charting.Series series = ((Morph.CSContracts.Charting.Series)(this.seriesTree.cpo()));
                    if ((series != default(Morph.CSContracts.Charting.Series))) {
                        ((System.Windows.Controls.MenuItem)(System.Windows.LogicalTreeHelper.FindLogicalNode(menu, StringTable.fsk(-891080680)))).IsChecked = (series.Style == Morph.CSContracts.SeriesStyle.Default);
                        ((System.Windows.Controls.MenuItem)(System.Windows.LogicalTreeHelper.FindLogicalNode(menu, StringTable.fsk(-891080480)))).IsChecked = (series.Style == Morph.CSContracts.SeriesStyle.Line);
                        ((System.Windows.Controls.MenuItem)(System.Windows.LogicalTreeHelper.FindLogicalNode(menu, StringTable.fsk(-891080497)))).IsChecked = (series.Style == Morph.CSContracts.SeriesStyle.Spline);
                        ((System.Windows.Controls.MenuItem)(System.Windows.LogicalTreeHelper.FindLogicalNode(menu, StringTable.fsk(-891080490)))).IsChecked = (series.Style == Morph.CSContracts.SeriesStyle.Area);
                    }
                })));
                
                #line default
                #line hidden
                return;
            case 6:
                
                #line 237 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(((System.Windows.RoutedEventHandler)((object sender, System.Windows.RoutedEventArgs args) => {
                    this.GetPresenter().SortSeries(((Morph.CSContracts.Charting.Series)(this.seriesTree.cpo())), Morph.CSContracts.SortOrder.Ascending);
                })));
                
                #line default
                #line hidden
                return;
            case 7:
                
                #line 241 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.sortSeriesDescending_Click);
                
                #line default
                #line hidden
                return;
            case 8:
                
                #line 245 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.seriesColumnCommands_Click);
                
                #line default
                #line hidden
                return;
            case 9:
                
                #line 249 "..\..\..\..\Controls\Chart\ChartEditControl.xaml"
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.seriesWorkArea_Click);
                
                #line default
                #line hidden
                return;
            case 10:
                this.categoryTree = ((CategoryTree)(target));
                return;
            case 11:
                this.LayoutGrid = ((System.Windows.Controls.Grid)(target));
                return;
            case 12:
                this.seriesTree = ((SeriesTree)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
