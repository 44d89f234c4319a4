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
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Resources;
    
    
    internal sealed class ColumnFormatComboBox : GroupedComboBox
    {
        
        private bool isSyncing;
        
        private DatasetGridControl columnSource;
        
        /// <summary>
        /// ColumnFormatComboBox constructor
        /// </summary>
        public ColumnFormatComboBox()
        {
            this.ItemsSource = FormatNames;
        }
        
        public static string[] FormatNames = new string[] {
                Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548615593)),
                ResourceStrings.ResolveString(548615513),
                ResourceStrings.ResolveString(548499310),
                ResourceStrings.ResolveString(548615490),
                ResourceStrings.ResolveString(548499298),
                ResourceStrings.ResolveString(548615525),
                ResourceStrings.ResolveString(548615450),
                ResourceStrings.ResolveString(548615436),
                ResourceStrings.ResolveString(548615487),
                ResourceStrings.ResolveString(548615470),
                ResourceStrings.ResolveString(548615389),
                ResourceStrings.ResolveString(548615371),
                ResourceStrings.ResolveString(548615409),
                ResourceStrings.ResolveString(548499219)};
        
        /// <summary>
        /// inherited
        /// </summary>
        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if ((isSyncing == false))
            {
                this.ApplySelectedFormat();
            }
            base.OnSelectionChanged(e);
        }
        
        public void SyncSelectedFormat()
        {
            if ((this.HasSelectedFields() == false))
            {
                return;
            }
            isSyncing = true;
            if ((System.Linq.Enumerable.All(this.GetSelectedFields(), this.HasSameFormatAsFirst) == true))
            {
                this.SelectedIndex = ((int)(this.GetSelectedFields()[0].MetaColumn.Format));
            }
            else
            {
                this.SelectedIndex = -1;
            }
            isSyncing = false;
        }
        
        private void ApplySelectedFormat()
        {
            if ((this.HasSelectedFields() == false))
            {
                return;
            }
            Morph.FSContracts.ColumnFormat format = ((Morph.FSContracts.ColumnFormat)(this.SelectedIndex));
            foreach (Morph.FSContracts.IField field in this.GetSelectedFields())
            {
                field.MetaColumn.Format = format;
            }
            this.GetColumnSource().RefreshGrid();
            this.OnFormatChanged(System.Linq.Enumerable.Select(this.GetSelectedFields(), selected => selected.MetaColumn));
        }
        
        private System.Collections.Generic.List<Morph.FSContracts.IField> GetSelectedFields()
        {
            return this.columnSource?.GetSelectedFields();
        }
        
        private bool HasSelectedFields()
        {
            return (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.GetSelectedFields()) == false);
        }
        
        public DatasetGridControl GetColumnSource()
        {
            return this.columnSource;
        }
        
        public void SetColumnSource(DatasetGridControl source)
        {
            this.columnSource = source;
            this.SyncSelectedFormat();
        }
        
        public event Morph.CSContracts.ObjectEventHandler<System.Collections.Generic.IEnumerable<Morph.FSContracts.MetaColumn>> FormatChanged;
        
        protected void OnFormatChanged(Morph.CSContracts.ObjectEventArgs<System.Collections.Generic.IEnumerable<Morph.FSContracts.MetaColumn>> e)
        {
            this.FormatChanged?.Invoke(this, e);
        }
        
        protected void OnFormatChanged(System.Collections.Generic.IEnumerable<Morph.FSContracts.MetaColumn> columns)
        {
            this.OnFormatChanged(new Morph.CSContracts.ObjectEventArgs<System.Collections.Generic.IEnumerable<Morph.FSContracts.MetaColumn>>(columns));
        }
        
        private bool HasSameFormatAsFirst(Morph.FSContracts.IField field)
        {
            return (field.MetaColumn.Format == (this.GetSelectedFields()[0].MetaColumn.Format));
        }
    }
}
