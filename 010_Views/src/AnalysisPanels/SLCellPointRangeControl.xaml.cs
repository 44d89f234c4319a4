using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using Morph;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace AnalysisPanels
{
    internal sealed class SLCellPointRangeControl : UserControl, IComponentConnector
    {
        private Cell m_Cell;
        private ColumnFormat m_ColumnFormat;
        private DatasetCellType? m_CellType;
        internal Border TextBorder;
        internal TextBlock TextHeader;
        internal Border FormulaBorder;
        internal TextBlock TextValue;
        internal Rectangle FormulaAccent;
        internal TextBlock FormulaValue;
        private bool _contentLoaded;

        public SLCellPointRangeControl()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e.ClickCount == 2)
            {
                Views.MessageService.ShowInfo(ResourceStrings.GetString(930878641), this);
            }
        }

        private void TextValue_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenu m = (ContextMenu)this.FindResource(ResourceStrings.GetString(930878516));
            if (m != null)
            {
                m.IsOpen = true;
            }
        }

        private void FormulaValue_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenu m = (ContextMenu)this.FindResource(ResourceStrings.GetString(930878501));
            if (m != null)
            {
                m.IsOpen = true;
            }
        }

        private void CopyTextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.CopyText();
        }

        private void CopyFormulaMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.CopyFormula();
        }

        private void CopyText()
        {
            this.CopyToClipboard(this.TextValue.Text);
        }

        private void CopyFormula()
        {
            this.CopyToClipboard(this.FormulaValue.Text);
        }

        private void CopyToClipboard(string text)
        {
            try
            {
                WinFormsUtil.CopyToClipboard(text, 10, 10);
            }
            catch (Exception ex)
            {
                Views.MessageService.ShowError(string.Format(ResourceStrings.GetString(930878477), ex.Message), this);
            }
        }

        private void HandleContent()
        {
            if (this.m_Cell != null)
            {
                WpfUtil.SetVisibility(true, new UIElement[] { this.TextHeader, this.TextValue });
                WpfUtil.SetVisibility(!String.IsNullOrEmpty(this.FormulaValue.Text), new UIElement[] { this.FormulaAccent, this.FormulaValue });
                return;
            }
            WpfUtil.SetVisibility(false, new UIElement[] { this.TextHeader, this.TextValue, this.FormulaAccent, this.FormulaValue });
        }

        public static DatasetCellType? GetDatasetCellType(Cell cell)
        {
            if (cell != null)
            {
                if (cell.IsNothing)
                {
                    return DatasetCellType.Empty;
                }
                if (cell.IsBoolean)
                {
                    return DatasetCellType.Boolean;
                }
                if (cell.IsNumber)
                {
                    return DatasetCellType.Number;
                }
                if (cell.IsError)
                {
                    return DatasetCellType.Error;
                }
                return DatasetCellType.Text;
            }
            return null;
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings.GetString(930879292), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((MenuItem)target).Click += new RoutedEventHandler(this.CopyTextMenuItem_Click);
                    return;
                case 2:
                    ((MenuItem)target).Click += new RoutedEventHandler(this.CopyFormulaMenuItem_Click);
                    return;
                case 3:
                    this.TextBorder = (Border)target;
                    return;
                case 4:
                    this.TextHeader = (TextBlock)target;
                    return;
                case 5:
                    this.FormulaBorder = (Border)target;
                    return;
                case 6:
                    this.TextValue = (TextBlock)target;
                    this.TextValue.MouseRightButtonUp += new MouseButtonEventHandler(this.TextValue_MouseRightButtonUp);
                    return;
                case 7:
                    this.FormulaAccent = (Rectangle)target;
                    return;
                case 8:
                    this.FormulaValue = (TextBlock)target;
                    this.FormulaValue.MouseRightButtonUp += new MouseButtonEventHandler(this.FormulaValue_MouseRightButtonUp);
                    return;
                default:
                    this._contentLoaded = true;
                    return;
            }
        }
    }
}
