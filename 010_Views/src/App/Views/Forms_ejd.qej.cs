namespace App.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using Morph.CSContracts;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.DataDrivers.Json;

    internal sealed class DatasetPreviewControl : UserControl, IComponentConnector
    {
        private CancellationTokenSource previewCancellation;

        private Dataset previewDataset;

        private CancellationTokenSource loadingDelayCancellation;

        internal DatasetView SourceSelector;

        internal EmptyStateControl LoadingOverlay;

        internal Grid ContentGrid;

        internal DatasetView PreviewGrid;

        internal TextBox CellTextBox;

        private bool contentLoaded;

        public DatasetPreviewControl()
        {
            this.InitializeComponent();
            this.PreviewGrid.SetSelectionChangedHandler(new Action(this.OnPreviewSelectionChanged));
        }

        public async void LoadPreviewAsync(Dataset dataset, ConstructJsonMode constructJsonMode, string columnName, bool makeArrayForSingleObject, bool excludeNullsFromArrays, bool groupByColumns, StringCollection groupColumns)
        {
            this.CancelPending();
            this.SourceSelector.SetDataset(dataset);
            this.SourceSelector.Refresh();
            if (dataset == null)
            {
                this.PreviewGrid.SetMessage(this.LocalizeText("#cs170"));
                this.PreviewGrid.SetDataset(null);
                this.PreviewGrid.Refresh();
                return;
            }
            CancellationTokenSource cancellation = new CancellationTokenSource();
            try
            {
                this.PreviewGrid.SetMessage(this.LocalizeText("#wait_building_json"));
                this.previewCancellation = cancellation;
                this.ShowLoadingAfterDelay();
                ValueTuple<Dataset, Dataset> preview = new ValueTuple<Dataset, Dataset>(null, null);
                await Task.Factory.StartNew(() =>
                {
                    JsonConstructDriver driver = new JsonConstructDriver(dataset, cancellation.Token)
                    {
                        Mode = constructJsonMode,
                        ColumnName = columnName,
                        MakeArrayForSingleObject = makeArrayForSingleObject,
                        ExcludeNullsFromArrays = excludeNullsFromArrays,
                        GroupByColumns = groupByColumns,
                        GroupColumns = groupColumns
                    };
                    preview = driver.Preview();
                }, cancellation.Token);
                this.HideLoading();
                if (preview.Item1 == null || preview.Item2 == null)
                {
                    this.previewDataset = null;
                    this.PreviewGrid.SetDataset(null);
                }
                else
                {
                    Dataset item = preview.Item1;
                    this.previewDataset = preview.Item2;
                    this.PreviewGrid.SetDataset(item);
                    this.PreviewGrid.Focus();
                    this.PreviewGrid.SelectCell(groupColumns.Count, 0);
                }
            }
            catch (Exception ex)
            {
                if (cancellation != this.previewCancellation)
                {
                    return;
                }
                this.HideLoading();
                this.PreviewGrid.SetMessage(string.Format(this.LocalizeText("#cs016"), ex.Message));
                this.PreviewGrid.SetDataset(null);
                this.PreviewGrid.Refresh();
            }
        }

        protected string LocalizeText(string e)
        {
            return Localizer.Localize(this, e) ?? string.Empty;
        }

        public void ClearSourceSelection()
        {
            this.SourceSelector.ClearSelection();
        }

        public void CancelPending()
        {
            if (this.previewCancellation != null)
            {
                this.previewCancellation.Cancel();
            }
            if (this.loadingDelayCancellation != null)
            {
                this.loadingDelayCancellation.Cancel();
            }
        }

        private void OnPreviewSelectionChanged()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            this.CellTextBox.Text = this.GetCellText(this.PreviewGrid.GetSelectedColumn(), this.PreviewGrid.GetSelectedRow());
            Mouse.OverrideCursor = null;
        }

        public string GetCellText(int e, int s)
        {
            if (this.previewDataset != null && this.previewDataset.Width > 0 && this.previewDataset.Length > 0 && NumberUtil.IsBetween<int>(e, 0, this.previewDataset.Width - 1, true, true) && NumberUtil.IsBetween<int>(s, 0, this.previewDataset.Length - 1, true, true))
            {
                return ContractsUtil.GetCellText(ContractsUtil.GetCell(this.previewDataset, e, s), this.previewDataset.Fields[e].MetaColumn.Format, null);
            }
            return string.Empty;
        }

        private async void ShowLoadingAfterDelay()
        {
            try
            {
                this.loadingDelayCancellation = new CancellationTokenSource();
                await Task.Delay(50, this.loadingDelayCancellation.Token);
                if (!this.loadingDelayCancellation.Token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, new UIElement[]
                    {
                        this.LoadingOverlay
                    });
                    WpfUtil.SetVisibility(false, new UIElement[]
                    {
                        this.ContentGrid
                    });
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        private void HideLoading()
        {
            if (this.loadingDelayCancellation != null)
            {
                this.loadingDelayCancellation.Cancel();
            }
            WpfUtil.SetVisibility(false, new UIElement[]
            {
                this.LoadingOverlay
            });
            WpfUtil.SetVisibility(true, new UIElement[]
            {
                this.ContentGrid
            });
            WpfUtil.DoEvents();
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri("/Morph.Server;component/windows/filecommands/filecommandconstructjsonform.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateHandlerDelegate(Type e, string s)
        {
            return Delegate.CreateDelegate(e, this, s);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int e, object s)
        {
            switch (e)
            {
                case 1:
                    this.SourceSelector = (DatasetView)s;
                    return;
                case 2:
                    this.LoadingOverlay = (EmptyStateControl)s;
                    return;
                case 3:
                    this.ContentGrid = (Grid)s;
                    return;
                case 4:
                    this.PreviewGrid = (DatasetView)s;
                    return;
                case 5:
                    this.CellTextBox = (TextBox)s;
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
