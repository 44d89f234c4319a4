using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Linq;

namespace App {
    internal sealed partial class OneDriveListFoldersView : CommandViewBase, System.Windows.Markup.IComponentConnector {
        
        internal TypifiedTextEditor PathEditor;
        
        internal ColumnPicker Picker;

        private bool _contentLoaded;
        
        public OneDriveListFoldersView(global::Morph.CSContracts.Commands.OneDriveCommandListFolders theCommand)
            : base(theCommand) {
            this.InitializeComponent();
            this.PathEditor.InitializeWithCatalogTypifiedTextControlBase();
            this.PathEditor.InitializeEditor(Morph.Global.GetImageSource("List16.png"), "List Documents/Files/Folders:", new Func<string, string>(this.ValidateName));
        }

        public global::Morph.CSContracts.Commands.OneDriveCommandListFolders GetListFoldersCommand()
        {
            return ((global::Morph.CSContracts.Commands.OneDriveCommandListFolders)(base.GetCommand()));
        }

        public override void ValidateFolderSettings(ChangeRecorder manager ) {
            if(!LocalTextValue().Equals(GetListFoldersCommand().RemoteFolderPath)) manager.AddChange(GetListFoldersCommand(), "RemoteFolderPath", GetListFoldersCommand().RemoteFolderPath, LocalTextValue());
            if(!GetListFoldersCommand().Columns.SequenceEqual(this.SelectedColumns())) manager.AddChange(GetListFoldersCommand(), "Columns", GetListFoldersCommand().Columns, this.SelectedColumns());
        }

        public override void ApplyChanges()
        {
            GetListFoldersCommand().RemoteFolderPath = LocalTextValue();
            GetListFoldersCommand().Columns = SelectedColumns();
        }

        public override bool ValidateInput()
        {
            if (!this.Picker.ValidateSelection("Remote Items to List: On the Remote Server")) return false;
            
            return true;
        }
        
        public override void SaveSettings()
        {
            this.PathEditor.SetEntityValues(EntityValues());
        }

        private string ValidateName(string value)
        {
            return EnsureValidCatalogItemName(value, false, false);
        }

        private TypifiedText LocalTextValue() {
            return this.PathEditor.TypifiedText;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph.Server.Sdk;component/catalog/gui/listfolders/catalogresulteditorlistfol" +
                    "ders.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.PathEditor = ((TypifiedTextEditor)(target));
            return;
            case 2:
            this.Picker = ((ColumnPicker)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
