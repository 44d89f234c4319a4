using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{

    /// <summary>
    /// Interaction logic for CatalogItemCommandTargetEditor.xaml
    /// </summary>
    internal sealed class CatalogItemCommandTargetEditor : UserControl, IComponentConnector
    {

        #region MEMBERS

        private bool _contentLoaded;
        private CancellationTokenSource _cancellationTokenSource;

        private List<string> _moduleNames = new List<string>();
        private CatalogResultType? _resultType;
        private CatalogItemCommandTargetDefinition _targetDefinition;

        internal TextBlock TargetTypeDescription;
        internal SelectionOptionControl catalogItemCommandTargetType;
        internal ActionTextBox textBox1;
        internal MissableItemComboBox cbModules;

        #endregion


        #region EVENTS

        public event EventHandler Changed;
        public event ObjectEventHandler<CatalogItem> ItemSelected;

        #endregion


        #region CONSTRUCTORS

        public CatalogItemCommandTargetEditor()
        {
            InitializeComponent();

            textBox1.ConfigureSyncAction(
                ResourceLoader.GetImage(ResHelper.ICO_CATALOGITEM_16), 
                Localizer.Localize("Browse Catalog ... "), 
                autocompleteStringProvider);
        }

        #endregion


        #region EVENT HANDLERS

        private void catalogItemCommandTargetType_Changed(object sender, EventArgs e)
        {
            if (_targetDefinition == null)
            {
                return;
            }

            _targetDefinition.TargetType = GetTargetType();

            UpdateUI();
            UpdateTargetTypeDescription();

            if (GetTargetType() == CatalogItemCommandTargetType.Module)
            {
                if (cbModules.SelectedIndex == -1 && cbModules.HasItems)
                {
                    cbModules.SelectedIndex = 0;
                }
                _targetDefinition.ModuleName = ModuleName;
            }
            else
            {
                _targetDefinition.ModuleName = string.Empty;
            }

            OnChanged(EventArgs.Empty);
        }

        private void cbModules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _targetDefinition.ModuleName = ModuleName;

            OnChanged(EventArgs.Empty);
        }

        #endregion


        #region METHODS

        private void UpdateUI()
        {
            WpfUtil.SetVisibility(GetTargetType() == CatalogItemCommandTargetType.CatalogItem, textBox1);
            WpfUtil.SetVisibility(GetTargetType() == CatalogItemCommandTargetType.Module, cbModules);
        }

        private void UpdateTargetTypeDescription()
        {
            TargetTypeDescription.Text = LocalizedEnumUtil.GetEnumDescription(GetTargetType());
        }

        private string autocompleteStringProvider(string stringValue)
        {
            CatalogItem item = CatalogPathBox.BrowseCatalog(stringValue, false, true, Window.GetWindow(this));
            if (item != null)
            {

                _targetDefinition.ItemId = item.Id;
                _targetDefinition.ItemPath = item.FullPath;

                _resultType = item.ResultType;

                stringValue = item.FullPath;

                OnItemSelected(item);
            }

            OnChanged(EventArgs.Empty);

            return stringValue;
        }

        private async void StartLoadItem()
        {
            _cancellationTokenSource?.Cancel();
            if (_targetDefinition.TargetType != CatalogItemCommandTargetType.CatalogItem || 
                _targetDefinition.ItemId == null)
            {
                return;
            }

            CancellationTokenSource cts = _cancellationTokenSource = new ();
            // GetItemWithCallbacksAsync ends a cancelled call with null, so only the source is checked.
            CatalogItem item = await CatalogOperations.GetItemWithCallbacksAsync(_targetDefinition.ItemId.Value, null, null, null, cts);
            if (cts.IsCancellationRequested)
            {
                return;
            }
            SetItemPath(item == null ? string.Empty : item.FullPath);

            _resultType = item?.ResultType;

            OnItemSelected(item);
        }

        public void CancelLoad()
        {
            _cancellationTokenSource?.Cancel();
        }

        #endregion

        #region PROPERTIES

        public CatalogItemCommandTargetType GetTargetType()
        {
            return (CatalogItemCommandTargetType)catalogItemCommandTargetType.SelectedOptionIndex;
        }

        public void SetTargetType(CatalogItemCommandTargetType value)
        {
            catalogItemCommandTargetType.SelectedOptionIndex = (int)value;
        }

        public List<string> GetModuleNames()
        {
            return _moduleNames;
        }

        public void SetModuleNames(List<string> value)
        {
            _moduleNames = value;
        }

        public string ModuleName
        {
            get => (string)cbModules.SelectedValue;
            set => cbModules.SelectedValue = value;
        }

        public string GetItemPath()
        {
            return textBox1.Text.Trim();
        }

        public void SetItemPath(string value)
        {
            textBox1.Text = value;
        }

        public CatalogResultType? GetResultType()
        {
            if (GetTargetType() != CatalogItemCommandTargetType.CatalogItem)
            {
                return null;
            }
            return _resultType;
        }

        public CatalogItemCommandTargetDefinition GetDefinition()
        {
            return _targetDefinition;
        }

        public void SetDefinition(CatalogItemCommandTargetDefinition value)
        {
            if (_targetDefinition == value)
            {
                return;
            }

            _targetDefinition = value;

            UpdateTargetDefinition();
        }

        private void UpdateTargetDefinition()
        {
            if (_targetDefinition == null)
            {
                return;
            }

            SetTargetType(_targetDefinition.TargetType);
            StartLoadItem();

            cbModules.LoadItemsFromStrings(GetModuleNames(), _targetDefinition.ModuleName, false);
            UpdateUI();
            UpdateTargetTypeDescription();
        }

        #endregion

        #region OTHER EVENTS

        /// <summary>
        /// Raises the Changed event.     
        /// </summary>
        protected void OnChanged(EventArgs e)
        {
            if (Changed != null)
            {
                Changed(this, e);
            }
        }


        /// <summary>
        /// Raises the ItemSelected event.     
        /// </summary>
        protected void OnItemSelected(ObjectEventArgs<CatalogItem> e)
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, e);
            }
        }

        protected void OnItemSelected(CatalogItem item)
        {
            OnItemSelected(new ObjectEventArgs<CatalogItem>(item));
        }

        #endregion

        #region VALIDATIONS
        public bool Validate()
        {
            if (GetTargetType() == CatalogItemCommandTargetType.CatalogItem)
            {
                if (!textBox1.ValidateInput("Path/Description", false, null, false))
                {
                    return false;
                }

            }

            else if (GetTargetType() == CatalogItemCommandTargetType.Module)
            {
                if (!cbModules.ValidateRequired("Module", null))
                {
                    return false;
                }
            }
            return true;
        }

        public void SetFocus()
        {
            if (GetTargetType() == CatalogItemCommandTargetType.CatalogItem)
            {
                textBox1.Focus();
            }
            else
            {
                cbModules.Focus();
            }
        }

        #endregion

        #region InitializeComponent
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph.Wpf.Common;V6.2.0.10;component/controls/textboxwithsuggestionscontrol.xaml" +
                    "", System.UriKind.Relative);

#line 1 "../../Controls/TextBoxWithSuggestionsControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.TargetTypeDescription = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 2:
                this.catalogItemCommandTargetType = ((SelectionOptionControl)(target));
                this.catalogItemCommandTargetType.SelectionChanged += new System.EventHandler(this.catalogItemCommandTargetType_Changed);
                return;
            case 3:
                this.textBox1 = ((ActionTextBox)(target));
                return;
            case 4:
                this.cbModules = ((MissableItemComboBox)(target));
                this.cbModules.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbModules_SelectionChanged);
                return;
            }
            this._contentLoaded = true;
        }
        #endregion
    }
}
