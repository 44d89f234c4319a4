namespace App.Views {
    using Morph.CSContracts;
    using Morph.CSContracts.AdvancedDataTypes;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Database.SqlDialects;
    using Morph.CSContracts.Util;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// SqlCommandCreate
    /// </summary>
    internal sealed class SqlCreateTableView : pr, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.Grid RootGrid;
        
        internal BorderedImageView FirstInputWarning;
        
        internal dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd TableNameControl;
        
        internal Morph.Controls.EnumComboBox TableExistsActionCombo;
        
        internal BorderedImageView ExistsErrorText;
        
        internal dje_zGX5FRQUA6ZL4NUL7KUDSY3M76MAQ_ejd DataTypesModeCombo;
        
        internal ColumnSelectorControl SimpleColumnsList;
        
        internal AdvancedColumnsEditor AdvancedColumnsList;
        
        internal InfoLabel ValidationText;
        
        private bool contentLoaded;
        
        private string lastDialectName = string.Empty;
        
        public SqlCreateTableView() {
            this.InitializeComponent();
            this.TableNameControl.HideChoiceMode();
            this.TableNameControl.HideFolderMode();
            this.ValidationText.viz("Web.DbCommands.DisplayMoreRecords", 100, HorizontalAlignment.Center, new RoutedEventHandler(this.OnResetAdvancedColumns));
        }
        
        public Morph.CSContracts.Commands.SqlCommandCreate GetCommand() {
            return ((Morph.CSContracts.Commands.SqlCommandCreate)(this.haf()));
        }
        
        public override void LoadFromCommand() {
            WpfUtil.SetVisibility((this.haf().Action.IsFirstInputCalculated == false), this.FirstInputWarning);
            this.SetTableName(this.GetCommand().TableName.Clone());
            this.TableExistsActionCombo.Initialize<SqlCreateTableExistsAction>(this.GetCommand().TableExistsAction);
            this.SetDataTypesMode(this.GetCommand().DataTypesMode);
            this.SimpleColumnsList.LoadColumns(this.GetCommand().SimpleColumns, this.GetCommand().Action.FirstInput);
            this.GetCommand().SimpleColumns = this.SimpleColumnsList.GetSelectedColumns().Clone();
            this.AdvancedColumnsList.rlm(this.GetCommand().AdvancedColumns, this.GetCommand().Action.FirstInput);
            this.UpdateVisibility();
            this.lastDialectName = this.GetCommand().SqlDialectName;
            this.ValidationText.Text = string.Empty;
            this.CheckSqlDialect();
        }
        
        public override void __ndda7b0b1370c4647bce9069a(ChangeRecorder recorder) {
            if ((this.GetTableName().Equals(this.GetCommand().TableName) == false)) {
                recorder.cxd(this.GetCommand(), "Database.TableName", this.GetCommand().TableName, this.GetTableName());
            }
            if ((this.GetTableExistsAction() != this.GetCommand().TableExistsAction)) {
                recorder.cxd(this.GetCommand(), "Database.TableExistsAction", this.GetCommand().TableExistsAction, this.GetTableExistsAction());
            }
            if ((this.GetDataTypesMode() != this.GetCommand().DataTypesMode)) {
                recorder.cxd(this.GetCommand(), "Database.DataTypesMode", this.GetCommand().DataTypesMode, this.GetDataTypesMode());
            }
            if ((this.GetDataTypesMode() == Morph.CSContracts.CreateTableDataTypesMode.SimpleColumns)) {
                if (((this.SimpleColumnsList.GetSelectedColumns() != null) 
                            && (this.SimpleColumnsList.GetSelectedColumns().SequenceEqual(this.GetCommand().SimpleColumns, new Morph.CSContracts.Actions.ExportColumnComparer()) == false))) {
                    recorder.cxd(this.GetCommand(), "Database.SimpleColumns", this.GetCommand().SimpleColumns, this.SimpleColumnsList.GetSelectedColumns());
                }
            }
            else {
                if (((this.AdvancedColumnsList.rlt() != null) 
                            && (this.AdvancedColumnsList.rlt().SequenceEqual(this.GetCommand().AdvancedColumns, new Morph.CSContracts.AdvancedDataTypes.AdvancedColumnComparer()) == false))) {
                    recorder.cxd(this.GetCommand(), "Database.AdvancedColumns", this.GetCommand().AdvancedColumns, this.AdvancedColumnsList.rlt());
                }
            }
        }
        
        public override void ApplyToCommand() {
            this.GetCommand().TableName = this.GetTableName();
            this.GetCommand().TableExistsAction = this.GetTableExistsAction();
            this.GetCommand().DataTypesMode = this.GetDataTypesMode();
            if ((this.GetDataTypesMode() == Morph.CSContracts.CreateTableDataTypesMode.SimpleColumns)) {
                this.GetCommand().SimpleColumns = this.SimpleColumnsList.GetSelectedColumns();
            }
            else {
                this.GetCommand().AdvancedColumns = this.AdvancedColumnsList.rlt();
            }
            SqlDialectBase dialect = this.ham();
            if ((dialect != null)) {
                this.GetCommand().SqlDialectName = dialect.GetDisplayName();
            }
            if ((this.hah() != null)) {
                this.GetCommand().DataConnectorDisplayName = ContractsUtil.GetDisplayName(this.hah().GetType());
                this.GetCommand().DriverName = this.hah().DriverName;
            }
        }
        
        public override bool ValidateInput() {
            if ((this.TableNameControl.ValidateInput("Web.TableName", null) == false)) {
                return false;
            }
            if ((this.GetDataTypesMode() == Morph.CSContracts.CreateTableDataTypesMode.SimpleColumns)) {
                if ((this.SimpleColumnsList.ValidateSelection() == false)) {
                    return false;
                }
            }
            else {
                if ((this.AdvancedColumnsList.rls() == false)) {
                    return false;
                }
            }
            return true;
        }
        
        public override void OnDataConnectorChanged(Morph.CSContracts.DataConnectors.DbDataConnectorBase connector) {
            this.UpdateExistsActionError();
            this.AdvancedColumnsList.rlz(connector);
            this.CheckSqlDialect();
        }
        
        private void CheckSqlDialect() {
            if ((this.hah() != null)) {
                SqlDialectBase dialect = this.ham();
                if ((dialect != null)) {
                    string dialectName = dialect.GetDisplayName();
                    if (string.IsNullOrEmpty(this.lastDialectName)) {
                        this.AdvancedColumnsList.rlp();
                    }
                    else {
                        if ((this.lastDialectName != dialectName)) {
                            this.ValidationText.Text = ("SqlDialect " + (dialectName + (" changed from " + (this.lastDialectName + (". Do you use a different Driver?" + "<LineBreak/>You should pay extra attention on AdvancedDataTypes!")))));
                        }
                        else {
                            // A pending warning stays until the user resets the advanced columns.
                        }
                    }
                    this.lastDialectName = dialectName;
                }
            }
            this.UpdateVisibility();
        }
        
        private void dje_zNK2HR3BV3AGEGHLCVAGBF_ejd(object sender, SelectionChangedEventArgs args) {
            this.UpdateExistsActionError();
        }
        
        private void dje_zZF23PE7DE24RKVMZADYTE_ejd(object sender, StringEventArgs args) {
            this.UpdateVisibility();
            if ((this.GetDataTypesMode() == Morph.CSContracts.CreateTableDataTypesMode.AdvancedColumns)) {
                this.AdvancedColumnsList.rln(this.SimpleColumnsList.GetSelectedColumnNames());
            }
            else {
                this.SimpleColumnsList.SetSelectedColumnNames(this.AdvancedColumnsList.rlu());
            }
        }
        
        private void OnResetAdvancedColumns(object sender, RoutedEventArgs args) {
            this.AdvancedColumnsList.rlp();
            this.ValidationText.Text = string.Empty;
            this.UpdateVisibility();
        }
        
        private string GetExistsActionError() {
            SqlDialectBase dialect = this.ham();
            if ((dialect == null)) {
                return string.Empty;
            }
            if (((this.GetTableExistsAction() == Morph.CSContracts.SqlCreateTableExistsAction.CreateTableIfNotExists) 
                        && (dialect.IsCreateTableIfNotExistsSupported == false))) {
                return "The database engine doesn\'t support [CREATE TABLE IF NOT EXISTS]!";
            }
            if (((this.GetTableExistsAction() == Morph.CSContracts.SqlCreateTableExistsAction.DropCreateTable) 
                        && (dialect.IsDropTableIfExistsSupported == false))) {
                return "The database engine doesn\'t support [DROP TABLE IF EXISTS]!";
            }
            if ((this.GetTableExistsAction() == Morph.CSContracts.SqlCreateTableExistsAction.Truncate)) {
                if (dialect.IsTruncateSupported) {
                    return "The existing table will be truncated.";
                }
                return "The database engine doesn\'t support [TRUNCATE]!";
            }
            return string.Empty;
        }
        
        private void UpdateVisibility() {
            WpfUtil.SetVisibility((this.GetDataTypesMode() == Morph.CSContracts.CreateTableDataTypesMode.SimpleColumns), this.SimpleColumnsList);
            bool hasMessage = (string.IsNullOrEmpty(this.ValidationText.Text) == false);
            WpfUtil.SetVisibility(((this.GetDataTypesMode() == Morph.CSContracts.CreateTableDataTypesMode.AdvancedColumns) 
                            && (hasMessage == false)), this.AdvancedColumnsList);
            WpfUtil.SetVisibility(((this.GetDataTypesMode() == Morph.CSContracts.CreateTableDataTypesMode.AdvancedColumns) 
                            && hasMessage), this.ValidationText);
            this.han().pxt();
        }
        
        private void UpdateExistsActionError() {
            this.ExistsErrorText.Text = this.GetExistsActionError();
            WpfUtil.SetVisibility((string.IsNullOrEmpty(this.ExistsErrorText.Text) == false), this.ExistsErrorText);
            this.han().pxt();
        }
        
        private Morph.CSContracts.TypifiedText GetTableName() {
            return this.TableNameControl.TypifiedText;
        }
        
        private void SetTableName(Morph.CSContracts.TypifiedText value) {
            this.TableNameControl.TypifiedText = value;
        }
        
        private Morph.CSContracts.SqlCreateTableExistsAction GetTableExistsAction() {
            return this.TableExistsActionCombo.SelectedEnumValue<Morph.CSContracts.SqlCreateTableExistsAction>();
        }
        
        private void SetTableExistsAction(Morph.CSContracts.SqlCreateTableExistsAction value) {
            this.TableExistsActionCombo.SelectedValue = value;
        }
        
        private Morph.CSContracts.CreateTableDataTypesMode GetDataTypesMode() {
            return ((Morph.CSContracts.CreateTableDataTypesMode)(this.DataTypesModeCombo.SelectedIndex));
        }
        
        private void SetDataTypesMode(Morph.CSContracts.CreateTableDataTypesMode value) {
            this.DataTypesModeCombo.SelectedIndex = ((int)(value));
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/panes/commands/sqlcommandcreate.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandlerDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [DebuggerNonUserCodeAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.RootGrid = ((System.Windows.Controls.Grid)(target));
                return;
            case 2:
                this.FirstInputWarning = ((BorderedImageView)(target));
                return;
            case 3:
                this.TableNameControl = ((dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd)(target));
                return;
            case 4:
                this.TableExistsActionCombo = ((Morph.Controls.EnumComboBox)(target));
                return;
            case 5:
                this.ExistsErrorText = ((BorderedImageView)(target));
                return;
            case 6:
                this.DataTypesModeCombo = ((dje_zGX5FRQUA6ZL4NUL7KUDSY3M76MAQ_ejd)(target));
                return;
            case 7:
                this.SimpleColumnsList = ((ColumnSelectorControl)(target));
                return;
            case 8:
                this.AdvancedColumnsList = ((AdvancedColumnsEditor)(target));
                return;
            case 9:
                this.ValidationText = ((InfoLabel)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}
