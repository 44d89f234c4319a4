/*
 * Holds three WPF views and a typed result page. OfferProductsPage is a wizard step: it builds one
 * radio button per offer item from kgc().hno(), loads the stored SKU, payment type and detail
 * values into its child controls, checks them in ValidateStep, writes them back in
 * ApplySelections, and picks the next step by kgc().hnf(). DelimitedTextPreview runs a
 * DelimitedTextSplitDriver on the given text and shows either a message or the raw preview plus a
 * column grid styled from the preview dataset. CallableUnitEditor edits a CallableUnitDefinition
 * that points at a module or a project file, keeps the matching Module or Project loaded, and
 * raises Changed after user edits. Each control loads its markup once in InitializeComponent and
 * receives its named parts through Connect before any other member uses them.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using Morph.Controls.DataGrid;

namespace App.Views
{
    /// <summary>
    /// Wizard step where the user picks one offer product and payment settings; all persistent
    /// state lives in the object returned by kgc(), and the page only copies it in (RefreshContent)
    /// and out (ApplySelections).
    /// </summary>
    internal sealed class OfferProductsPage : EmailDialogBase, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// These named parts are null until Connect assigns them from markup connection IDs 1 to 5,
        /// so nothing may touch them before InitializeComponent has run.
        /// </summary>
        internal System.Windows.Controls.TextBlock StatusText;
        internal OptionComboBox Offers;
        internal ActionBar Actions;
        internal PaymentTypeSelector TypeSelector;
        internal PaymentDetailsPanel Details;
        /// <summary>
        /// Set on the first InitializeComponent call so the markup is loaded only once; Connect's
        /// default branch also sets it.
        /// </summary>
        private bool contentLoaded;
        /// <summary>
        /// InitializeComponent has to run first, because every other member reads the named child
        /// controls it wires up.
        /// </summary>
        public OfferProductsPage() {
            InitializeComponent();
        }
        /// <summary>
        /// Back is always allowed from this step; the checks that can block progress are in
        /// ValidateStep.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override bool CanGoBack() {
            return true;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public override bool CanGoForward() {
            return true;
        }
        /// <summary>
        /// Rebuilds the offer list and then pushes the stored values into the controls. The SKU,
        /// payment type and details are applied only after the buttons exist, so the SKU passed to
        /// mrg has buttons whose Tag holds a SKU to match against.
        /// </summary>
        public override void RefreshContent() {
            // The same hnp() flag picks the status text and, in CreateOfferButton, decides whether
            // each caption gets a description suffix.
            if (kgc().hnp()) {
                StatusText.Text = kgq(StringLookup.ehv(1634048766));
            } else {
                StatusText.Text = kgq(StringLookup.ehv(1634048736));
            }
            // mqo runs before any button is added, so it has to stay ahead of the loop.
            Offers.mqo();
            // A null or empty hno() list leaves the option box without buttons instead of failing
            // in the foreach.
            if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)kgc().hno())) {
                foreach (Morph.DataDrivers.BridaRen.Model.OfferProductListItem item in kgc().hno()) {
                    Offers.mqm(CreateOfferButton(item));
                }
            }
            SetSelectedSku(kgc().hlz());
            SetPaymentType(kgc().hmd());
            SetDetailsFlag(kgc().hmf());
            SetDetailsText(kgc().hmh());
            // The action bar is shown only when the license check cyo() returns true and hidden
            // otherwise.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(LicenseManager.bnh().cyo(), new System.Windows.UIElement[]{Actions});
        }
        /// <summary>
        /// Builds one of two layouts. With no SpecialPrice it is a plain caption of name, purchase
        /// price and currency. With a SpecialPrice it is a TextBlock: name, the struck-through
        /// standard price, then special price and currency. Either way the SKU goes into Tag.
        /// </summary>
        private System.Windows.Controls.RadioButton CreateOfferButton(Morph.DataDrivers.BridaRen.Model.OfferProductListItem item) {
            System.Windows.Controls.RadioButton button = null;
            string caption, priceText;
            // SpecialPrice being null is the only thing that selects the plain caption;
            // PurchasePrice is used only in this branch.
            if ((object)item.SpecialPrice == null) {
                caption = string.Format(kgq(StringLookup.ehv(1634048711)), (object)item.Product.HintName, (object)item.PurchasePrice.Value.ToString(StringLookup.ehv(1634198694)), (object)item.PurchasePrice.Currency);
                if (!kgc().hnp()) {
                    caption += string.Format(StringLookup.ehv(1634048809), (object)Morph.DataDrivers.BridaRen.Helpers.OfferProductUIHelper.GetOrderCollectionUIItemDescription(item));
                }
                button = ControlFactory.fyx(caption, default(System.Nullable<System.Windows.Thickness>), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);
            } else {
                System.Windows.Controls.TextBlock textBlock = ControlFactory.fyp(null, default(System.Nullable<System.Windows.Thickness>), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, false, false, false, null);
                textBlock.Inlines.Add(string.Format(kgq(StringLookup.ehv(1634048804)), (object)item.Product.HintName));
                // The standard price is shown crossed out in a brush looked up by key;
                // FindResource throws if that key can't be found in the resource tree.
                textBlock.Inlines.Add((System.Windows.Documents.Inline)new System.Windows.Documents.Run(item.StandardPrice.Value.ToString(StringLookup.ehv(1634198694))){TextDecorations = System.Windows.TextDecorations.Strikethrough, Foreground = (System.Windows.Media.Brush)this.FindResource((object)StringLookup.ehv(1634179787))});
                // SpecialPrice.Value gives the price object, whose own Value and Currency are
                // formatted here.
                priceText = string.Format(StringLookup.ehv(1634048791), (object)item.SpecialPrice.Value.Value.ToString(StringLookup.ehv(1634198694)), (object)item.SpecialPrice.Value.Currency);
                // Same rule as the plain caption: the description suffix is added only when hnp()
                // is false.
                if (!kgc().hnp()) {
                    priceText += string.Format(StringLookup.ehv(1634048809), (object)Morph.DataDrivers.BridaRen.Helpers.OfferProductUIHelper.GetOrderCollectionUIItemDescription(item));
                }
                textBlock.Inlines.Add(priceText);
                button = ControlFactory.fyy(textBlock, default(System.Nullable<System.Windows.Thickness>), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);
            }
            // Tag carries the SKU so each button can be tied back to its offer item by SKU.
            button.Tag = (object)item.Product.ProductSKU;
            return button;
        }
        /// <summary>
        /// Checks run in order and stop at the first failure. Only the empty-SKU case shows a
        /// dialog here, after calling mrb on the option box; TypeSelector.ste() and Details.afur()
        /// can each veto the step on their own.
        /// </summary>
        public override bool ValidateStep() {
            if (string.IsNullOrEmpty(GetSelectedSku())) {
                Offers.mrb();
                Dialogs.diz(kgq(StringLookup.ehv(1634049675)), (System.Windows.DependencyObject)this);
                return false;
            }
            if (!TypeSelector.ste()) {
                return false;
            }
            if (!Details.afur()) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies the control values back into kgc(). TypeSelector.stf() is called before the
        /// payment type is read.
        /// </summary>
        public override void ApplySelections() {
            TypeSelector.stf();
            kgc().hme(GetPaymentType());
            kgc().hmg(GetDetailsFlag());
            kgc().hmi(GetDetailsText());
            kgc().hma(GetSelectedSku());
            // IsSelectedProduct compares against kgc().hlz(), not directly against the SKU read
            // from Offers. SingleOrDefault stores null when no item matches and throws when two
            // items share the SKU.
            kgc().hmc(System.Linq.Enumerable.SingleOrDefault<Morph.DataDrivers.BridaRen.Model.OfferProductListItem>((System.Collections.Generic.IEnumerable<Morph.DataDrivers.BridaRen.Model.OfferProductListItem>)kgc().hno(), new System.Func<Morph.DataDrivers.BridaRen.Model.OfferProductListItem, bool>(IsSelectedProduct)));
            kgc().hlu(false);
        }
        /// <summary>
        /// A new step object is created on each call; which of the two types depends only on
        /// kgc().hnf().
        /// </summary>
        public override EmailDialogBase CreateNextStep() {
            if (!kgc().hnf()) {
                return new dje_zHYBNUANGBDF5VEHHUR4BCLG463MHG6DUMS_ejd();
            }
            return new dje_zCM2997GNAG8F89LS6M2WNJC266QDMAMC7W_ejd();
        }
        /// <summary>
        /// The selected value is cast with 'as', so a non-string selection gives null, which
        /// ValidateStep treats as nothing selected.
        /// </summary>
        private string GetSelectedSku() {
            return Offers.mrf() as string;
        }
        private void SetSelectedSku(string sku) {
            Offers.mrg(sku);
        }
        /// <summary>
        /// The remaining accessors forward straight to TypeSelector and Details and hold no state
        /// of their own.
        /// </summary>
        private Morph.DataDrivers.BridaRen.Model.PaymentType GetPaymentType() {
            return TypeSelector.stg();
        }
        private void SetPaymentType(Morph.DataDrivers.BridaRen.Model.PaymentType paymentType) {
            TypeSelector.sth(paymentType);
        }
        private bool GetDetailsFlag() {
            return Details.afus();
        }
        private void SetDetailsFlag(bool value) {
            Details.afut(value);
        }
        private string GetDetailsText() {
            return Details.afuu();
        }
        private void SetDetailsText(string text) {
            Details.afuv(text);
        }
        /// <summary>
        /// Loads the page markup from a relative URI once; later calls return at once because of
        /// contentLoaded.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringLookup.ehv(1634048774), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, resourceLocator);
        }
        /// <summary>
        /// Binds a handler named in markup to a method of this instance by name; CreateDelegate
        /// throws if no method with that name and signature exists.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, (object)this, handler);
        }
        /// <summary>
        /// Maps each markup connection ID to its field; an unknown ID only marks the content as
        /// loaded.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.StatusText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 2:
                this.Offers = ((OptionComboBox)(target));
                return;
            case 3:
                this.Actions = ((ActionBar)(target));
                return;
            case 4:
                this.TypeSelector = ((PaymentTypeSelector)(target));
                return;
            case 5:
                this.Details = ((PaymentDetailsPanel)(target));
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
        /// <summary>
        /// Used by ApplySelections as the SingleOrDefault predicate; matching is by plain string
        /// equality on the SKU.
        /// </summary>
        private bool IsSelectedProduct(Morph.DataDrivers.BridaRen.Model.OfferProductListItem item) {
            return item.Product.ProductSKU == kgc().hlz();
        }
    }
    /// <summary>
    /// Result page typed to CrossTable; the constructor passes a lookup key to iun and
    /// GetCrossTable returns whatever hvi() yields.
    /// </summary>
    internal sealed class CrossTableResultPage : ResultPageBase<Morph.CSContracts.CrossTable> {
        public CrossTableResultPage() {
            this.iun(StringLookup.ehv(1634140955));
        }
        public Morph.CSContracts.CrossTable GetCrossTable() {
            return this.hvi();
        }
    }
    /// <summary>
    /// Preview control for splitting delimited text: a text box for the raw preview and a grid for
    /// the split columns.
    /// </summary>
    internal sealed class DelimitedTextPreview : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Source of cell styles for the grid; set to null whenever a message or the no-columns
        /// state is shown, so GetCellStyle then runs with a null dataset.
        /// </summary>
        private Morph.FSContracts.Dataset previewDataset;
        internal TextBox PreviewText;
        internal GridSplitter Splitter;
        internal dje_zSB85445K6B3DP9FQC96V3BSYP7TWYT9WSA_ejd Grid;
        private bool contentLoaded;
        /// <summary>
        /// The cell-style callback is registered after InitializeComponent, since Grid is null
        /// until Connect assigns it.
        /// </summary>
        public DelimitedTextPreview() {
            this.InitializeComponent();
            this.Grid.abox(new System.Func<int, int, System.Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>>(this.GetCellStyle));
        }
        /// <summary>
        /// Drops the preview dataset, puts the message in the text box and calls abnx(true, true)
        /// on the grid.
        /// </summary>
        public void ShowMessage(string message) {
            this.previewDataset = null;
            this.PreviewText.Text = message;
            this.Grid.abnx(true, true);
        }
        /// <summary>
        /// Guards run in a fixed order, each showing a message and returning: metadata not
        /// calculated, empty text, equal decimal and thousand separators, then a separator
        /// validation error. Only then is the driver built. Any exception thrown in the body is
        /// turned into a formatted message rather than passed on.
        /// </summary>
        public void UpdatePreview(string text, Morph.FSContracts.ColumnFormat columnFormat, Morph.CSContracts.Actions.TextSeparator separator, Morph.CSContracts.DecimalSeparator decimalSeparator, Morph.CSContracts.ThousandSeparator thousandSeparator, bool trimValues, bool skipEmpty, Morph.CSContracts.StringCollection columnNames, bool keepRest, string restColumnName, Morph.CSContracts.MetaDataset metaDataset) {
            this.UpdateLayout();
            try {
                if (!Morph.CSContracts.MetaDataset.IsCalculated(metaDataset)) {
                    this.ShowMessage(this.Localize(StringLookup.ehv(1634145620)));
                    return;
                }
                if (string.IsNullOrEmpty(text)) {
                    this.ShowMessage(this.Localize(StringLookup.ehv(1634145697)));
                    return;
                }
                // The message names the separator by its enum description, so it can be shown even
                // though the two settings clash.
                if (Morph.CSContracts.Util.ContractsUtil.AreDecimalAndThousandSeparatorsEqual(decimalSeparator, thousandSeparator)) {
                    this.ShowMessage(string.Format(StringLookup.ehv(1634196958), (object)Morph.CSContracts.Util.EnumUtil.GetEnumDescription((System.Enum)decimalSeparator)));
                    return;
                }
                string validationError = separator.Validate();
                if (!string.IsNullOrEmpty(validationError)) {
                    this.ShowMessage(validationError);
                    return;
                }
                Morph.DataDrivers.Text.DelimitedTextSplitDriver driver;
                Morph.DataDrivers.Text.DelimitedTextSplitDriverOptions options = new Morph.DataDrivers.Text.DelimitedTextSplitDriverOptions(text, columnFormat, separator, decimalSeparator, thousandSeparator, trimValues, skipEmpty, columnNames, keepRest, restColumnName);
                // CancellationToken.None means the preview load can't be cancelled once started.
                driver = new Morph.DataDrivers.Text.DelimitedTextSplitDriver(metaDataset.Dataset, options, CancellationToken.None);
                this.PreviewText.Text = driver.LoadPreview();
                // With no column names there is nothing to split into, so the grid gets a
                // localized empty text and no dataset.
                if (!System.Linq.Enumerable.Any<string>((System.Collections.Generic.IEnumerable<string>)columnNames)) {
                    this.previewDataset = null;
                    this.Grid.absf(this.Localize(StringLookup.ehv(1634145664)));
                    this.Grid.abnx(true, true);
                } else {
                    this.Grid.absf(StringLookup.ehv(1634174869));
                    // Columns are cleared before the rebuild so columns from an earlier preview
                    // don't remain next to the new ones.
                    this.Grid.abod().Clear();
                    this.previewDataset = driver.LoadPreviewDataset();
                    if ((object)this.previewDataset != null) {
                        // One grid column is added per field name, in the dataset's field order.
                        foreach (string fieldName in (System.Collections.Generic.IEnumerable<string>)this.previewDataset.FieldNames) {
                            this.Grid.abod().Add(new Morph.Controls.DataGrid.DataGridColumn(){Name = fieldName});
                        }
                        this.Grid.abok(this.previewDataset.Length);
                    } else {
                        // A null preview dataset still leaves the grid in a consistent state by
                        // passing zero instead of a length.
                        this.Grid.abok(0);
                    }
                    this.Grid.abnw();
                }
            } catch (Exception error) {
                this.ShowMessage(string.Format(this.Localize(StringLookup.ehv(1634145747)), (object)error.Message));
            }
        }
        /// <summary>
        /// Asks ContractsUtil for text, alignment and brushes of one cell of previewDataset, with
        /// null passed for both brush arguments.
        /// </summary>
        private Tuple<string, System.Windows.TextAlignment, Brush, Brush> GetCellStyle(int row, int column) {
            return Morph.CSContracts.Util.ContractsUtil.GetCellTextAlignmentColor((Morph.FSContracts.IDataset)this.previewDataset, row, column, (System.Windows.Media.Brush)null, (System.Windows.Media.Brush)null);
        }
        /// <summary>
        /// A null result from Localizer becomes an empty string, so string.Format and text
        /// assignments never receive null.
        /// </summary>
        protected string Localize(string key) {
            return Morph.CSContracts.Localization.Localizer.Localize((object)this, key) ?? string.Empty;
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringLookup.ehv(1634144793), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, resourceLocator);
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, (object)this, handler);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.PreviewText = ((System.Windows.Controls.TextBox)(target));
                return;
            case 2:
                this.Splitter = ((System.Windows.Controls.GridSplitter)(target));
                return;
            case 3:
                this.Grid = ((dje_zSB85445K6B3DP9FQC96V3BSYP7TWYT9WSA_ejd)(target));
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }
    /// <summary>
    /// Editor for a CallableUnitDefinition that targets either a module of the current project or a
    /// separate project file; it keeps the matching Module or Project loaded for GetTables and
    /// GetResultTable.
    /// </summary>
    internal sealed class CallableUnitEditor : UserControl, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Must be set through SetEditorContext before SetCallableUnit, since loading reads kzp()
        /// and kzq() from it.
        /// </summary>
        private EditorContext editorContext;
        private Project project;
        private Module module;
        private CallableUnitDefinition callableUnit;
        /// <summary>
        /// Clone of the last project path that was loaded or assigned; the path handler compares
        /// against it to skip reloading an unchanged path.
        /// </summary>
        private TypifiedPath lastProjectPath;
        /// <summary>
        /// Backing delegate for the Changed event, updated without locks by the accessors below.
        /// </summary>
        private EventHandler changed;
        internal System.Windows.Controls.ColumnDefinition LeftColumn;
        internal System.Windows.Controls.ColumnDefinition RightColumn;
        internal System.Windows.Controls.TextBlock DescriptionText;
        internal CallableUnitTypeSelector TypeSelector;
        internal dje_z6SYAMUBS6MF8ZR4JAPAA978CH43ZY5XDYA_ejd ModuleSelector;
        internal Morph.Controls.ImageButton OpenButton;
        internal Morph.Controls.TypifiedFilePathControl FilePathInput;
        private bool contentLoaded;
        /// <summary>
        /// After the markup is loaded, the module selector is set up through ojc, oji and oit with
        /// localized texts, and the file path input is told to disallow its first value.
        /// </summary>
        public CallableUnitEditor() {
            this.InitializeComponent();
            this.ModuleSelector.ojc();
            this.ModuleSelector.oji();
            this.ModuleSelector.oit(this.Localize(StringLookup.ehv(1634175986)), this.Localize(StringLookup.ehv(1634175971)), LabelProvider.kjt(StringLookup.ehv(1634175937)));
            this.FilePathInput.DisallowFirstValue();
        }
        public EditorContext GetEditorContext() {
            return this.editorContext;
        }
        public void SetEditorContext(EditorContext context) {
            this.editorContext = context;
        }
        public Project GetProject() {
            return this.project;
        }
        private void SetProject(Project value) {
            this.project = value;
        }
        public Module GetModule() {
            return this.module;
        }
        private void SetModule(Module value) {
            this.module = value;
        }
        /// <summary>
        /// OpenProject is handed over as the callback that the file path control calls with the
        /// project and parameters.
        /// </summary>
        public void ShowFilePicker(Project currentProject, Module currentModule, MetaDataset metaDataset) {
            this.FilePathInput.ShowOpenButton(this.Localize(StringLookup.ehv(1634175025)), currentProject, currentModule, metaDataset, new System.Action<Project, ParameterCollection>(this.OpenProject));
        }
        /// <summary>
        /// Does nothing for a null definition. The type-changed handler is detached while the type
        /// is set, so loading does not write Type back or raise Changed, and is reattached at the
        /// end.
        /// </summary>
        private void LoadCallableUnit() {
            if ((object)this.callableUnit == null) {
                return;
            }
            this.TypeSelector.dje_z63YJTHVT_ejd -= new System.EventHandler(this.OnUnitTypeChanged);
            // The module named by kzq() is removed from the list given to the selector.
            System.Collections.Generic.List<string> moduleNames = GetEditorContext().kzp().Modules.Names;
            if (moduleNames.Contains(GetEditorContext().kzq().Name)) {
                moduleNames.Remove(GetEditorContext().kzq().Name);
            }
            this.ModuleSelector.oib(moduleNames);
            this.SetUnitType(this.callableUnit.Type);
            // The clone is taken before the path is pushed into FilePathInput, so the path handler
            // starts with this path as its last known value.
            this.lastProjectPath = this.callableUnit.ProjectFileName.Clone();
            this.SetTypifiedPath(this.callableUnit.ProjectFileName);
            this.SetTypifiedText(this.callableUnit.ModuleName);
            // Only the object for the current type is loaded; the other one is left as it was.
            if (this.callableUnit.Type == CallableUnitType.Project) {
                this.LoadProject(this.GetTypifiedPath());
            } else if (this.callableUnit.Type == CallableUnitType.Module) {
                this.LoadModule(this.GetTypifiedText());
            }
            this.TypeSelector.dje_z63YJTHVT_ejd += new System.EventHandler(this.OnUnitTypeChanged);
            this.UpdateControls();
            this.UpdateDescription();
        }
        /// <summary>
        /// Selector index 0 shows ModuleSelector and OpenButton, index 1 shows FilePathInput.
        /// OpenButton is enabled only at index 0 and only while a module is loaded.
        /// </summary>
        private void UpdateControls() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.TypeSelector.dje_zUXJQ3WCNHFVWJ42_ejd == 0, new System.Windows.UIElement[]{this.ModuleSelector, this.OpenButton});
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.TypeSelector.dje_zUXJQ3WCNHFVWJ42_ejd == 1, new System.Windows.UIElement[]{this.FilePathInput});
            Morph.CSContracts.Util.WpfUtil.EnableControls(this.TypeSelector.dje_zUXJQ3WCNHFVWJ42_ejd == 0 && !((object)this.GetModule() == null), new System.Windows.UIElement[]{this.OpenButton});
        }
        private void UpdateDescription() {
            this.DescriptionText.Text = this.TypeSelector.dje_zUXJQ3WCNHFVWJ42_ejd == 0 ? this.Localize(StringLookup.ehv(1634174986)) : this.Localize(StringLookup.ehv(1634175009));
        }
        /// <summary>
        /// Only project targets have a relative path to check; every other type passes.
        /// </summary>
        public bool IsRelativePathValid() {
            if (this.GetCallableUnit().Type == CallableUnitType.Project) {
                return this.FilePathInput.ValidateRelativePath();
            }
            return true;
        }
        /// <summary>
        /// Module targets are checked by the selector's ohw. Project targets must pass path
        /// validation and must not resolve to the current project's own file: a path equal to
        /// currentProject.FilePath, even if it differs only in letter case, focuses the input,
        /// shows a dialog and fails. Other types pass.
        /// </summary>
        public bool ValidateSelection(Project currentProject, ParameterCollection parameters) {
            if (this.GetCallableUnit().Type == CallableUnitType.Module) {
                return this.ModuleSelector.ohw(this.Localize(StringLookup.ehv(1634175102)), null);
            }
            if (this.GetCallableUnit().Type == CallableUnitType.Project) {
                if (!this.FilePathInput.Validate(this.Localize(StringLookup.ehv(1634175084)), null)) {
                    return false;
                }
                string path = Morph.CSContracts.Util.MorphUtil.SafeGetTypifiedPathValue(this.GetTypifiedPath(), currentProject, parameters, true, (MetaDataset)null);
                // An empty FilePath on the current project skips the self-reference check.
                if (!string.IsNullOrEmpty(currentProject.FilePath) && Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(path, currentProject.FilePath)) {
                    this.FilePathInput.Focus();
                    Dialogs.diz(this.Localize(StringLookup.ehv(1634175060)), (System.Windows.DependencyObject)this);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Resolves the path with the throwing GetTypifiedPathValue and raises an exception for a
        /// missing file, so every failure ends in one dialog; the error text gets a suffix appended
        /// unless it already ends with it.
        /// </summary>
        private void OpenProject(Project currentProject, ParameterCollection parameters) {
            try {
                string path = Morph.CSContracts.Util.MorphUtil.GetTypifiedPathValue(this.GetTypifiedPath(), currentProject, parameters, true, (MetaDataset)null);
                if (!System.IO.File.Exists(path)) {
                    throw new System.Exception(string.Format(this.Localize(StringLookup.ehv(1634175145)), (object)path));
                }
                AppServices.fqh(path, null);
            } catch (Exception error) {
                Dialogs.diz(string.Format(this.Localize(StringLookup.ehv(1634175106)), (object)Morph.CSContracts.Util.StringUtil.AppendIfNotEndsWith(error.Message, StringLookup.ehv(1634175212), false)), (System.Windows.DependencyObject)this);
            }
        }
        /// <summary>
        /// A null or valueless path, or any error while resolving or reading the file, leaves
        /// Project null. The new Project is stored before ReadFile, so a failed read is reset to
        /// null in the catch.
        /// </summary>
        private void LoadProject(TypifiedPath path) {
            if ((object)path != null && path.HasValue) {
                try {
                    string fileName = Morph.CSContracts.Util.MorphUtil.GetTypifiedPathValue(path, this.GetEditorContext().kzp(), this.GetEditorContext().kzq().Parameters, true, (MetaDataset)null);
                    this.SetProject(new Project());
                    this.GetProject().ReadFile(fileName, false);
                } catch (Exception) {
                    this.SetProject(null);
                }
            } else {
                this.SetProject(null);
            }
        }
        /// <summary>
        /// Looks the module up by exact, case-sensitive name among the current project's modules.
        /// No match gives null; a name shared by two modules makes SingleOrDefault throw, which is
        /// also caught and leaves null.
        /// </summary>
        private void LoadModule(TypifiedText moduleName) {
            if ((object)moduleName != null && moduleName.HasValue) {
                try {
                    CallableUnitEditor.ModuleNameFilter filter = new CallableUnitEditor.ModuleNameFilter();
                    filter.ModuleName = moduleName.GetTextValue(this.GetEditorContext().kzq().Parameters, (MetaDataset)null);
                    this.SetModule(System.Linq.Enumerable.SingleOrDefault<Module>((System.Collections.Generic.IEnumerable<Module>)this.GetEditorContext().kzp().Modules, new System.Func<Module, bool>(filter.Matches)));
                } catch (Exception) {
                    this.SetModule(null);
                }
            } else {
                this.SetModule(null);
            }
        }
        public CallableUnitDefinition GetCallableUnit() {
            return this.callableUnit;
        }
        /// <summary>
        /// Assigning the same instance again is ignored, so LoadCallableUnit runs only when a
        /// different object (or null) is set.
        /// </summary>
        public void SetCallableUnit(CallableUnitDefinition value) {
            if ((object)this.callableUnit == (object)value) {
                return;
            }
            this.callableUnit = value;
            this.LoadCallableUnit();
        }
        public TypifiedText GetTypifiedText() {
            return this.ModuleSelector.TypifiedText;
        }
        public void SetTypifiedText(TypifiedText value) {
            this.ModuleSelector.TypifiedText = value;
        }
        public TypifiedPath GetTypifiedPath() {
            return this.FilePathInput.TypifiedPath;
        }
        public void SetTypifiedPath(TypifiedPath value) {
            this.FilePathInput.TypifiedPath = value;
        }
        /// <summary>
        /// The selector index and CallableUnitType are converted by plain casts, so the enum values
        /// must match the selector's item order.
        /// </summary>
        public CallableUnitType GetUnitType() {
            return (CallableUnitType)this.TypeSelector.dje_zUXJQ3WCNHFVWJ42_ejd;
        }
        public void SetUnitType(CallableUnitType value) {
            this.TypeSelector.dje_zUXJQ3WCNHFVWJ42_ejd = (int)value;
        }
        /// <summary>
        /// The left column takes the given total minus the right column's numeric width, e.g. 400
        /// with a right column of 150 gives a 250-pixel left column.
        /// </summary>
        public void SetLeftColumnWidth(int width) {
            this.LeftColumn.Width = new System.Windows.GridLength(width - this.RightColumn.Width.Value, System.Windows.GridUnitType.Pixel);
        }
        /// <summary>
        /// True when the object needed for the current type is not loaded; any type other than
        /// project or module always reports true. callableUnit must be non-null here.
        /// </summary>
        public bool NeedsProjectLoad() {
            if (this.callableUnit.Type == CallableUnitType.Project) {
                return (object)this.GetProject() == null;
            }
            if (this.callableUnit.Type == CallableUnitType.Module) {
                return (object)this.GetModule() == null;
            }
            return true;
        }
        /// <summary>
        /// Project targets return the tables of the project's StartModule, module targets those of
        /// the module; null when nothing is loaded for the current type.
        /// </summary>
        public System.Collections.Generic.List<Morph.CSContracts.Table> GetTables() {
            if (this.callableUnit.Type == CallableUnitType.Project && (object)this.GetProject() != null) {
                return this.GetProject().StartModule.Tables;
            }
            if (this.callableUnit.Type == CallableUnitType.Module && (object)this.GetModule() != null) {
                return this.GetModule().Tables;
            }
            return null;
        }
        /// <summary>
        /// Returns null when nothing is loaded, which F# code reads as None.
        /// </summary>
        public FSharpOption<Morph.CSContracts.Table> GetResultTable() {
            if (this.callableUnit.Type == CallableUnitType.Project && (object)this.GetProject() != null) {
                return this.GetProject().StartModule.ResultTable;
            }
            if (this.callableUnit.Type == CallableUnitType.Module && (object)this.GetModule() != null) {
                return this.GetModule().ResultTable;
            }
            return null;
        }
        /// <summary>
        /// Writes the selected type into the definition and loads the matching object only if it
        /// isn't loaded yet, so a Project or Module loaded earlier is kept when switching back and
        /// forth.
        /// </summary>
        private void OnUnitTypeChanged(object sender, System.EventArgs args) {
            this.callableUnit.Type = (CallableUnitType)this.TypeSelector.dje_zUXJQ3WCNHFVWJ42_ejd;
            if (this.callableUnit.Type == CallableUnitType.Project && (object)this.GetProject() == null) {
                this.LoadProject(this.GetTypifiedPath());
            } else if (this.callableUnit.Type == CallableUnitType.Module && (object)this.GetModule() == null) {
                this.LoadModule(this.GetTypifiedText());
            }
            this.UpdateControls();
            this.UpdateDescription();
            this.OnChanged(System.EventArgs.Empty);
        }
        /// <summary>
        /// Reloads the module from the selector's current text, then refreshes the button state and
        /// raises Changed.
        /// </summary>
        void dje_zNJFHBRZ8Y6KZEKNZ2YVED_ejd(object sender, System.EventArgs args) {
            this.LoadModule(this.GetTypifiedText());
            this.UpdateControls();
            this.OnChanged(System.EventArgs.Empty);
        }
        /// <summary>
        /// Asks qzl(false) for a new module and does nothing if it returns null. Otherwise its name
        /// is added to the selector's list and selected, it is loaded, and Changed is raised.
        /// </summary>
        void dje_z7NUZDHQLA9NCCK7ADM9CF_ejd(object sender, StringEventArgs args) {
            Module newModule = AppServices.fpn().uis().qzl(false);
            if ((object)newModule != null) {
                // With exactly two modules in the project and ral() false, ram(true) is called
                // before the new module is added to the selector.
                if (((System.Collections.ObjectModel.Collection<Module>)this.GetEditorContext().kzp().Modules).Count == 2 && !AppServices.fpn().uis().ral()) {
                    AppServices.fpn().uis().ram(true);
                }
                // oia() must return a List<string>; the cast throws for any other type.
                System.Collections.Generic.List<string> moduleNames = (System.Collections.Generic.List<string>)(object)this.ModuleSelector.oia();
                moduleNames.Add(newModule.Name);
                this.ModuleSelector.oib(moduleNames);
                this.ModuleSelector.TypifiedText.Value = newModule.Name;
                this.ModuleSelector.ohr();
                this.ModuleSelector.oiu();
                this.LoadModule(this.GetTypifiedText());
                this.UpdateControls();
                this.OnChanged(System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// Skips work when the resolved path equals, ignoring case, either the loaded project's
        /// FilePath or the resolved last path. Otherwise it reloads, raises Changed even if the
        /// load left Project null, and stores a clone of the new path as the last one.
        /// </summary>
        void dje_z4WQT3RVHRXPPM8APED9FC_ejd(object sender, System.EventArgs args) {
            string path = Morph.CSContracts.Util.MorphUtil.SafeGetTypifiedPathValue(this.GetTypifiedPath(), this.GetEditorContext().kzp(), this.GetEditorContext().kzq().Parameters, true, (MetaDataset)null);
            if (!((object)this.GetProject() == null) && Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(this.GetProject().FilePath, path)) {
                return;
            }
            if (!((object)this.lastProjectPath == null) && Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(Morph.CSContracts.Util.MorphUtil.SafeGetTypifiedPathValue(this.lastProjectPath, this.GetEditorContext().kzp(), this.GetEditorContext().kzq().Parameters, true, (MetaDataset)null), path)) {
                return;
            }
            this.LoadProject(this.GetTypifiedPath());
            this.OnChanged(System.EventArgs.Empty);
            this.lastProjectPath = this.GetTypifiedPath().Clone();
        }
        /// <summary>
        /// Acts only when a module is loaded. The confirmation result stops the call only when it
        /// is explicitly false; true or null both go on to qzr with the module.
        /// </summary>
        void dje_z4NJ5MXRFNSTXBGZRDXG3Q_ejd(object sender, System.Windows.RoutedEventArgs args) {
            if ((object)this.GetModule() != null) {
                Module selectedModule = this.GetModule();
                System.Nullable<bool> confirmed = this.GetEditorContext().kzk().xfp.adip(true);
                if (!confirmed.GetValueOrDefault() & confirmed.HasValue) {
                    return;
                }
                this.GetEditorContext().kzk().xfz.qzr(selectedModule);
            }
        }
        private string Localize(string key) {
            return Morph.CSContracts.Localization.Localizer.Localize((object)this, key) ?? string.Empty;
        }
        /// <summary>
        /// Add and remove swap the delegate with CompareExchange and retry if another thread
        /// changed the field between the read and the swap, so no subscription is lost without a
        /// lock.
        /// </summary>
        public event System.EventHandler Changed {
            add {
                System.EventHandler current = this.changed;
                System.EventHandler original;
                do {
                    original = current;
                    System.EventHandler combined = (System.EventHandler)(object)System.Delegate.Combine((System.Delegate)original, (System.Delegate)value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, combined, original);
                } while ((object)current != (object)original);
            }
            remove {
                System.EventHandler current = this.changed;
                System.EventHandler original;
                do {
                    original = current;
                    System.EventHandler reduced = (System.EventHandler)(object)System.Delegate.Remove((System.Delegate)original, (System.Delegate)value);
                    current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, reduced, original);
                } while ((object)current != (object)original);
            }
        }
        /// <summary>
        /// With no subscribers the field is null and raising the event does nothing.
        /// </summary>
        protected void OnChanged(System.EventArgs args) {
            this.changed?.Invoke((object)this, args);
        }
        /// <summary>
        /// Loads the editor markup from a relative URI once; the contentLoaded guard makes repeated
        /// calls return at once.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringLookup.ehv(1634175204), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, resourceLocator);
        }
        /// <summary>
        /// Binds a handler named in markup to a method of this instance by name; CreateDelegate
        /// throws when no matching method exists.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, (object)this, handler);
        }
        /// <summary>
        /// Maps connection IDs 1 to 7 to the named fields; any other ID only marks the content as
        /// loaded.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.LeftColumn = ((System.Windows.Controls.ColumnDefinition)(target));
                return;
            case 2:
                this.RightColumn = ((System.Windows.Controls.ColumnDefinition)(target));
                return;
            case 3:
                this.DescriptionText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 4:
                this.TypeSelector = ((CallableUnitTypeSelector)(target));
                return;
            case 5:
                this.ModuleSelector = ((dje_z6SYAMUBS6MF8ZR4JAPAA978CH43ZY5XDYA_ejd)(target));
                return;
            case 6:
                this.OpenButton = ((Morph.Controls.ImageButton)(target));
                return;
            case 7:
                this.FilePathInput = ((Morph.Controls.TypifiedFilePathControl)(target));
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
        /// <summary>
        /// Predicate holder for LoadModule: a module matches when its Name equals ModuleName by
        /// ordinal string equality, so a null ModuleName matches only a module with a null name.
        /// </summary>
        private sealed class ModuleNameFilter {
            public string ModuleName;
            public ModuleNameFilter() {
            }
            internal bool Matches(Module candidate) {
                return candidate.Name == this.ModuleName;
            }
        }
    }
}
