using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Views;

namespace Editors
{
    internal sealed class FixedWidthColumnEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private bool secondaryShown;
        internal EmptyListNotice emptyNotice;
        internal System.Windows.Controls.HeaderedItemsControl columnList;
        internal ButtonControl firstInput;
        private bool contentLoaded;

        public FixedWidthColumnEditor()
        {
            InitializeComponent();
            columnList.ItemContainerGenerator.StatusChanged += new EventHandler((e, s) =>
            {
                if (columnList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    foreach (var x in columnList.Items)
                    {
                        var m = WpfUtil.FindItemControl<ValidatedTextBox>(columnList, x, "PART_FirstLineTextTextBox", true);
                        var n = WpfUtil.FindItemControl<ValidatedTextBox>(columnList, x, "PART_SecondLineTextTextBox", true);
                        WpfUtil.SetVisibility(IsSecondaryShown(), new System.Windows.UIElement[] { n });
                        WpfUtil.SetVisibility(!IsSecondaryShown(), new System.Windows.UIElement[] { m });
                    }
            });
        }

        public bool IsSecondaryShown() => secondaryShown;

        public void SetSecondaryShown(bool e) => secondaryShown = e;

        public void FocusFirstInput() => firstInput.Focus();

        public void RefreshColumns() => WpfUtil.RefreshItemsControl(columnList);

        public FixedWidthColumnCollection GetColumns() => (FixedWidthColumnCollection)columnList.ItemsSource;

        public void SetColumns(FixedWidthColumnCollection e)
        {
            columnList.ItemsSource = e;
            UpdateEmptyState();
        }

        private void dje_zYS4UFYLGGLD9Q4Q_ejd(object e, System.Windows.Input.KeyEventArgs s)
        {
            if (s.Key == System.Windows.Input.Key.Return)
                OnSubmitRequested(EventArgs.Empty);
        }

        private void dje_zNW8XMNTH3DW5843LPR94F_ejd(object e, System.Windows.RoutedEventArgs s) => OnSubmitRequested(EventArgs.Empty);

        private void dje_zNCCBHGLLFJKWGZA_ejd(object e, System.Windows.RoutedEventArgs s)
        {
            GetColumns().Add(new FixedWidthColumn());
            UpdateEmptyState();
        }

        private void dje_zVWKHZP9D93VFL9A_ejd(object e, System.Windows.RoutedEventArgs s)
        {
            var d = (FixedWidthColumn)((Morph.Controls.ImageButton)e).Tag;
            OnColumnChanged(d);
            GetColumns().Remove(d);
            UpdateEmptyState();
        }

        public void FillRowTexts(List<string> e, bool s)
        {
            if (!IsSecondaryShown())
                return;
            var d = s ? e.Count - 2 : e.Count - 1;
            if (!CollectionUtil.IsListNullOrEmpty(e))
                for (var x = 0; x <= d; x++)
                {
                    if (x > GetColumns().Count - 1)
                        break;
                    var y = columnList.Items[x];
                    WpfUtil.FindItemControl<ValidatedTextBox>(columnList, y, "PART_SecondLineTextTextBox", true).Text = e[x];
                    if (x > columnList.Items.Count - 1)
                        break;
                }
        }

        public void UpdateEmptyState()
        {
            WpfUtil.SetVisibility(!GetColumns().Any(), new System.Windows.UIElement[] { emptyNotice });
            WpfUtil.SetVisibility(GetColumns().Any(), new System.Windows.UIElement[] { columnList });
        }

        public event ObjectEventHandler<FixedWidthColumn> ColumnChanged;

        public event EventHandler SubmitRequested;

        protected void OnColumnChanged(ObjectEventArgs<FixedWidthColumn> e) => ColumnChanged?.Invoke(this, e);

        protected void OnColumnChanged(FixedWidthColumn e) => OnColumnChanged(new ObjectEventArgs<FixedWidthColumn>(e));

        protected void OnSubmitRequested(EventArgs e) => SubmitRequested?.Invoke(this, e);

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
                return;
            contentLoaded = true;
            var uriComponent = new Uri("/Morph;component/contracts/custom/actions/fixedwidthcolumncollectioncontrol.xaml",
                UriKind.Relative);
            System.Windows.Application.LoadComponent(this, uriComponent);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateEventDelegate(Type e, string s) => Delegate.CreateDelegate(e, this, s);

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int d, object s)
        {
            switch (d)
            {
                case 1:
                    emptyNotice = (EmptyListNotice)s;
                    return;
                case 2:
                    columnList = (System.Windows.Controls.HeaderedItemsControl)s;
                    return;
                case 3:
                    firstInput = (ButtonControl)s;
                    return;
            }

            contentLoaded = true;
        }
    }
}
