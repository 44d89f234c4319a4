namespace Editors
{
    using Morph.Controls;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.Tableau;
    using Morph.DataDrivers.Tableau.RestApi.DTO;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;

    internal sealed class RunFlowDialog : CommandPageBase, IComponentConnector
    {
        private CancellationTokenSource cancellationTokenSource;
        private List<Flow> flows;
        internal MissableComboBox flowSelector;
        internal ImageButton runButton;
        internal LoadingIndicator loadingIndicator;
        internal EmptyStatePanel emptyStatePanel;
        private bool contentLoaded;

        public RunFlowDialog(TableauCommandRunFlow e)
            : base(e)
        {
            InitializeComponent();
        }

        public TableauCommandRunFlow GetCommand() =>
            (TableauCommandRunFlow) GetEditedCommand();

        public override void RunFlowCommand()
        {
            LoadFlows();
        }

        public override void ValidateFlowName(ChangeRecorder e)
        {
            if (GetSelectedFlowName() != GetCommand().FlowName)
                e.RecordChange(GetCommand(), StringTable.GetString(1647232586), GetCommand().FlowName, GetSelectedFlowName());
        }

        public override void ApplySelection()
        {
            GetCommand().FlowName = GetSelectedFlowName();
        }

        public override bool IsSelectionValid()
        {
            if (!flowSelector.ValidateSelection(StringTable.GetString(1647232603), null))
                return false;
            return true;
        }

        public override void Dispose()
        {
            CancelLoading();
        }

        private void UpdateControls()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.emptyStatePanel.Text), new UIElement[] { this.emptyStatePanel });
            WpfUtil.EnableControls(!string.IsNullOrEmpty(this.GetSelectedFlowName()), new UIElement[] { this.runButton });
            GetPageHost().RefreshButtons();
        }

        private void BeginLoading()
        {
            cancellationTokenSource = new CancellationTokenSource();
            loadingIndicator.Show();
            emptyStatePanel.Text = string.Empty;
            UpdateControls();
        }

        private void EndLoading()
        {
            loadingIndicator.Hide();
            UpdateControls();
        }

        private void CancelLoading()
        {
            this.cancellationTokenSource?.Cancel();
        }

        public string GetSelectedFlowName() =>
            flowSelector.SelectedValue;

        private void dje_zLGMS8PK9TSES7UHCSFVNW_ejd(object e, SelectionChangedEventArgs s)
        {
            UpdateControls();
        }

        private void dje_z3AHZURAKA92MLXA_ejd(object e, RoutedEventArgs s)
        {
            LoadFlows();
        }

        private void dje_zSDTGTLZPH9DVELZBDV354_ejd(object e, RoutedEventArgs s)
        {
            if (!CollectionUtil.IsListNullOrEmpty(this.flows) && !string.IsNullOrEmpty(GetSelectedFlowName()))
            {
                Flow site = this.flows.FirstOrDefault(IsSelectedFlow);
                if (site != null && !string.IsNullOrEmpty(site.WebpageUrl))
                {
                    BrowserLauncher.OpenUrl(site.WebpageUrl, null);
                }
            }
        }

        private async void LoadFlows()
        {
            CancelLoading();
            this.flows = null;
            if (GetConnection() != null)
            {
                IEnumerable<string> itemsSource;
                CancellationTokenSource loadTokenSource = null;
                string selectedName = GetSelectedFlowName();
                if (string.IsNullOrEmpty(selectedName)) 
                    selectedName = GetCommand().FlowName;
                if (!string.IsNullOrEmpty(GetCommand().FlowName))
                {
                    flowSelector.SetItems(new string[] { selectedName }, selectedName, false);
                }
                try
                {
                    try
                    {
                        BeginLoading();
                        loadTokenSource = this.cancellationTokenSource;
                        TableauServerMetadataDriver driver = await TableauServerMetadataDriver.ResolveVersionAndCreateAsync(GetConnection(), loadTokenSource.Token);
                        List<Flow> loadedFlows = await driver.GetFlowsAsync(loadTokenSource.Token);
                        loadTokenSource.Token.ThrowIfCancellationRequested();
                        this.flows = loadedFlows;
                        itemsSource = this.flows.Select(e => e.Name);
                        flowSelector.SetItems(itemsSource, selectedName, false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        emptyStatePanel.ShowError(ex, null);
                    }
                }
                finally
                {
                    if (loadTokenSource == null || loadTokenSource == this.cancellationTokenSource)
                        EndLoading();
                }
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.GetString(1647232619), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateEventDelegate(Type e, string s) =>
            Delegate.CreateDelegate(e, this, s);

        [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        void IComponentConnector.Connect(int e, object s)
        {
            switch (e)
            {
                case 1:
                    flowSelector = (MissableComboBox) s;
                    break;

                case 2:
                    runButton = (ImageButton) s;
                    break;

                case 3:
                    loadingIndicator = (LoadingIndicator) s;
                    break;

                case 4:
                    emptyStatePanel = (EmptyStatePanel) s;
                    break;

                default:
                    contentLoaded = true;
                    break;
            }
        }

        private bool IsSelectedFlow(Flow e) =>
            e.Name == this.GetSelectedFlowName();
    }
}
