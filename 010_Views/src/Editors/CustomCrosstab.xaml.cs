using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed class ColumnTotalsPanel : UserControl, IComponentConnector
    {
        private ColumnTotalCollection _rowTotals;

        /// <summary>
        /// Boolean flag to indicate that the form is still loading its controls.
        /// While this is true, for instance, change events will not be fired.
        /// </summary>
        private bool isLoading = false;
        private EventHandler _changed;
        private ItemsControl listbox;
        private bool _contentLoaded;

        public ColumnTotalsPanel()
        {
            InitializeComponent();
            listbox.ItemContainerGenerator.StatusChanged += ItemGeneratorStatusChanged;
        }

        public ColumnTotalCollection GetTotals()
        {
            return _rowTotals;
        }

        private void SetAggregationCollection(ColumnTotalCollection rowTotals)
        {
            _rowTotals = rowTotals;
        }

        public void BindColumns(IList<string> names, ColumnTotalCollection rowTotals)
        {
            SetAggregationCollection(rowTotals);
            listbox.ItemsSource = names;
        }

        private void AggregationChanged(object sender, EventArgs e)
        {
            EnumSelector selector = (EnumSelector) sender;
            string name = (string) selector.Tag;
            Aggregation a = (Aggregation) selector.GetValueOrNull();

            ColumnTotal total = GetTotals().FindByKey(name);

            if (total == null)
            {
                if (a != Aggregation.None)
                {
                    GetTotals().Add(new ColumnTotal(name, a));
                }
            }
            else if (a == Aggregation.None)
            {
                GetTotals().Remove(total);
            }
            else
            {
                total.Aggregation = a;
            }

            if (!isLoading)
            {
                OnChange(EventArgs.Empty);
            }
        }

        public void SyncAggregationMenus()
        {
            if (listbox.ItemsSource == null)
            {
                return;
            }

            VirtualizingStackPanel stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(listbox);
            isLoading = true;
            foreach (ContentPresenter cp in stackPanel.Children)
            {
                string name = WpfUtil.FindFirstVisualChild<TextBlock>(cp).Text;

                EnumSelector selector = WpfUtil.FindFirstVisualChild<EnumSelector>(cp);
                if (selector.GetItemCount() == 0)
                {
                    selector.AddItemNoChange("User-count", null, null, null, Aggregation.None);
                    selector.AddItemNoChange("Sum", null, null, null, Aggregation.Sum);
                    selector.AddItemNoChange("Average", null, null, null, Aggregation.Avg);
                }

                ColumnTotal total = GetTotals().FindByKey(name);
                if (total != null)
                {
                    selector.SetValue(total.Aggregation);
                }
                else
                {
                    selector.SetValue(Aggregation.None);
                }
            }

            isLoading = false;
        }

        public void ClearAggregations()
        {
            foreach (ColumnTotal total in GetTotals())
            {
                total.Aggregation = Aggregation.None;
            }
            SyncAggregationMenus();
        }

        public void AddTotalsChanged(EventHandler handler)
        {
            EventHandler prev;
            EventHandler desired;

            do
            {
                prev = _changed;
                desired = (EventHandler) Delegate.Combine(prev, handler);
            } while (Interlocked.CompareExchange(ref _changed, desired, prev) != prev);
        }

        public void RemoveTotalsChanged(EventHandler handler)
        {
            EventHandler prev;
            EventHandler desired;

            do
            {
                prev = _changed;
                desired = (EventHandler) Delegate.Remove(prev, handler);
            } while (Interlocked.CompareExchange(ref _changed, desired, prev) != prev);
        }

        protected void OnChange(EventArgs e)
        {
            _changed?.Invoke(this, e);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;

            System.Uri resourceLocater = new System.Uri("/Morph;component/ui/gui/usercontrols/customcrosstab.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                listbox = ((System.Windows.Controls.ItemsControl)(target));
                return;
            }
            this._contentLoaded = true;
        }

        private void ItemGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (listbox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                SyncAggregationMenus();
            }
        }
    }
}
