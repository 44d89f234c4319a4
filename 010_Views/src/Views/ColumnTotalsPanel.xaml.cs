namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Actions.Verify;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Parameters;
    using Morph.Properties;
    using Morph.Server.Sdk.Model;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Resources;
    
    
    /// <summary>
    /// Interaction logic for ColumnTotalsPanel.xaml
    /// </summary>
    internal sealed partial class ColumnTotalsPanel : System.Windows.Controls.UserControl
    {
        
        private Morph.CSContracts.PdfReporting.ColumnTotalCollection columnTotals;
        
        private bool isRefreshing;
        
        /// <summary>
        /// ColumnTotalsPanel constructor
        /// </summary>
        public ColumnTotalsPanel()
        {
            this.InitializeComponent();
            this.itemsControl.ItemContainerGenerator.StatusChanged += this.OnItemContainerStatusChanged;
        }
        
        public Morph.CSContracts.PdfReporting.ColumnTotalCollection GetColumnTotals()
        {
            return this.columnTotals;
        }
        
        private void SetColumnTotals(Morph.CSContracts.PdfReporting.ColumnTotalCollection totals)
        {
            this.columnTotals = totals;
        }
        
        public void Bind(System.Collections.Generic.IList<string> columnNames, Morph.CSContracts.PdfReporting.ColumnTotalCollection totals)
        {
            this.SetColumnTotals(totals);
            this.itemsControl.ItemsSource = columnNames;
        }
        
        private void OnAggregationChanged(object sender, System.EventArgs e)
        {
            ToggleGroup group = ((ToggleGroup)(sender));
            string key = ((string)(group.Tag));
            Morph.CSContracts.Aggregation aggregation = ((Morph.CSContracts.Aggregation)(group.GetSelectedTag()));
            Morph.CSContracts.PdfReporting.ColumnTotal total = this.GetColumnTotals().FindByKey(key);
            if ((total == null))
            {
                if ((aggregation != Morph.CSContracts.Aggregation.None))
                {
                    this.GetColumnTotals().Add(new Morph.CSContracts.PdfReporting.ColumnTotal(key, aggregation));
                }
            }
            else
            {
                if ((aggregation == Morph.CSContracts.Aggregation.None))
                {
                    this.GetColumnTotals().Remove(total);
                }
                else
                {
                    total.Aggregation = aggregation;
                }
            }
            if ((this.isRefreshing == false))
            {
                this.OnTotalsChanged(System.EventArgs.Empty);
            }
        }
        
        public void RefreshAggregations()
        {
            if ((this.itemsControl.ItemsSource == null))
            {
                return;
            }
            System.Windows.Controls.VirtualizingStackPanel panel = Morph.Wpf.Common.Utils.WpfUtil.FindFirstVisualChild<System.Windows.Controls.VirtualizingStackPanel>(this.itemsControl);
            if ((panel == null))
            {
                return;
            }
            this.isRefreshing = true;
            foreach (System.Windows.UIElement child in panel.Children)
            {
                Morph.CSContracts.PdfReporting.ColumnTotal total;
                string key = Morph.Wpf.Common.Utils.WpfUtil.FindFirstVisualChild<System.Windows.Controls.TextBlock>(((System.Windows.Controls.ContentPresenter)(child))).Text;
                ToggleGroup group = Morph.Wpf.Common.Utils.WpfUtil.FindFirstVisualChild<ToggleGroup>(((System.Windows.Controls.ContentPresenter)(child)));
                if ((group.GetItemCount() == 0))
                {
                    group.AddButton(ResourceStrings.ResolveString(548533766), null, default(System.Nullable<double>), default(System.Nullable<double>), Morph.CSContracts.Aggregation.None);
                    group.AddButton(ResourceStrings.ResolveString(548537093), null, default(System.Nullable<double>), default(System.Nullable<double>), Morph.CSContracts.Aggregation.Sum);
                    group.AddButton(ResourceStrings.ResolveString(548628981), null, default(System.Nullable<double>), default(System.Nullable<double>), Morph.CSContracts.Aggregation.Average);
                }
                total = this.GetColumnTotals().FindByKey(key);
                if ((total != null))
                {
                    group.SelectByTag(total.Aggregation);
                }
                else
                {
                    group.SelectByTag(Morph.CSContracts.Aggregation.None);
                }
            }
            this.isRefreshing = false;
        }
        
        public void ResetAggregations()
        {
            foreach (Morph.CSContracts.PdfReporting.ColumnTotal total in this.GetColumnTotals())
            {
                total.Aggregation = Morph.CSContracts.Aggregation.None;
            }
            this.RefreshAggregations();
        }
        
        public event System.EventHandler TotalsChanged;
        
        protected void OnTotalsChanged(System.EventArgs e)
        {
            this.TotalsChanged?.Invoke(this, e);
        }
        
        private void OnItemContainerStatusChanged(object sender, System.EventArgs e)
        {
            if ((this.itemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated))
            {
                this.RefreshAggregations();
            }
        }
    }
}
